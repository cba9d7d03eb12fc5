/*
 * Turns an exception left by an MVC action into an HTTP response whose body is the joined
 * exception messages. The status is 501 for NotImplementedException and 500 for every other
 * exception, and the exception is marked handled.
 */
namespace SeldaRen
{
  using System.Diagnostics.CodeAnalysis;
  using System.Net;
  using Core.Extensions;
  using Microsoft.AspNetCore.Mvc;
  using Microsoft.AspNetCore.Mvc.Filters;

  public class ExceptionFilter : IActionFilter, IOrderedFilter
  {
    /// <summary>
    /// The highest order makes this the innermost ordered action filter, so its OnActionExecuted
    /// sees the exception before the other filters.
    /// </summary>
    public int Order => int.MaxValue;

    public void OnActionExecuting(ActionExecutingContext context)
    {
    }

    public void OnActionExecuted([NotNull] ActionExecutedContext context)
    {
      if (context.Exception is null)
        return;

      var message = context.Exception.JoinMessages("\r\n", true);

      var statusCode = context.Exception is System.NotImplementedException
        ? HttpStatusCode.NotImplemented
        : HttpStatusCode.InternalServerError;

      context.Result = new ObjectResult(message)
      {
        StatusCode = (int)statusCode
      };
      context.ExceptionHandled = true;
    }
  }
}
