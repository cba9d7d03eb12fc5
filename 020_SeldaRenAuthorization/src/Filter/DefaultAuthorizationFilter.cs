using System.Linq;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc.Authorization;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;

namespace SeldaRen.Authorization.Filter
{
    /// <summary>
    /// Applies a policy to the actions that carry no authorization attribute ([Authorize] or
    /// [AllowAnonymous]) of their own, on the action or its controller.
    /// </summary>
    public class DefaultAuthorizationFilter : IAsyncAuthorizationFilter
    {
        private readonly string policy;

        public DefaultAuthorizationFilter(string policy)
        {
            this.policy = policy;
        }

        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            var metadata = context.ActionDescriptor.EndpointMetadata;
            if (metadata.OfType<IAuthorizeData>().Any() || metadata.OfType<IAllowAnonymous>().Any())
            {
                return;
            }

            var policyProvider = context.HttpContext.RequestServices.GetRequiredService<IAuthorizationPolicyProvider>();
            var authorizationPolicy = await policyProvider.GetPolicyAsync(policy).ConfigureAwait(false);
            await new AuthorizeFilter(authorizationPolicy).OnAuthorizationAsync(context).ConfigureAwait(false);
        }
    }
}
