/*
 * Resolves the named policy from the request services, authenticates with it and then authorizes.
 * A failed outcome becomes a challenge or a forbid result on the context. Success leaves
 * context.Result unset, so the action runs.
 */
using System.Linq;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Policy;
using Microsoft.AspNetCore.Mvc;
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
        /// <summary>
        /// The name of the policy, looked up through IAuthorizationPolicyProvider on every request
        /// that is not skipped.
        /// </summary>
        private readonly string policy;

        public DefaultAuthorizationFilter(string policy)
        {
            this.policy = policy;
        }

        public async Task OnAuthorizationAsync(AuthorizationFilterContext context)
        {
            var metadata = context.ActionDescriptor.EndpointMetadata;
            // EndpointMetadata gathers the attributes of both the action and its controller, so
            // either attribute on either one skips the default policy entirely.
            if (metadata.OfType<IAuthorizeData>().Any() || metadata.OfType<IAllowAnonymous>().Any())
            {
                return;
            }

            var services = context.HttpContext.RequestServices;
            var authorizationPolicy = await services.GetRequiredService<IAuthorizationPolicyProvider>().GetPolicyAsync(policy).ConfigureAwait(false);
            var policyEvaluator = services.GetRequiredService<IPolicyEvaluator>();
            // Authentication runs first because AuthorizeAsync uses its result to choose between a
            // challenge (no authenticated user) and forbid (authenticated but not allowed).
            var authenticateResult = await policyEvaluator.AuthenticateAsync(authorizationPolicy, context.HttpContext).ConfigureAwait(false);
            var authorizeResult = await policyEvaluator.AuthorizeAsync(authorizationPolicy, authenticateResult, context.HttpContext, context).ConfigureAwait(false);
            if (authorizeResult.Challenged)
            {
                // Both results name the policy's authentication schemes, so the challenge or
                // forbid goes to those scheme handlers.
                context.Result = new ChallengeResult(authorizationPolicy.AuthenticationSchemes.ToArray());
            }
            else if (authorizeResult.Forbidden)
            {
                context.Result = new ForbidResult(authorizationPolicy.AuthenticationSchemes.ToArray());
            }
        }
    }
}
