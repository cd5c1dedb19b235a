/*
 * Permission-based authorization: a requirement lists permission names, and the handler succeeds
 * when the user holds a permission claim matching any one of them.
 */
using Microsoft.AspNetCore.Authorization;

namespace LANBERO.Shared.Authorization;

public class PermissionRequirement(params string[] permissions) : IAuthorizationRequirement
{
    public string[] Permissions { get; } = permissions;
}

public class PermissionAuthorizationHandler : AuthorizationHandler<PermissionRequirement>
{
    public const string ClaimType = "permission";

    protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, PermissionRequirement requirement)
    {
        // With no match the handler neither succeeds nor fails, and the decision is left to other
        // handlers.
        if (requirement.Permissions.Any(p => context.User.HasClaim(ClaimType, p)))
        {
            context.Succeed(requirement);
        }

        return Task.CompletedTask;
    }
}
