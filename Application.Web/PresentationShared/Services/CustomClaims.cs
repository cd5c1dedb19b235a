/*
 * Turns a principal's user id claim into permission claims by looking up that user's roles, and
 * attaches the claims as an extra identity.
 */
using System.Security.Claims;
using JWTTokenHelper;
using LANBERO.PresentationShared.Providers;
using LANBERO.Shared.Authorization;

namespace LANBERO.PresentationShared.Services;

public interface ICustomClaims
{
    Task AddClaimsAsync(ClaimsPrincipal principal);
}

public class CustomClaims(RolesProvider rolesProvider) : ICustomClaims
{
    public async Task AddClaimsAsync(ClaimsPrincipal principal)
    {
        // A missing or unparsable id becomes Guid.Empty, and the lookup still runs with it.
        Guid.TryParse(principal.Identity?.GetValue(ClaimTypes.NameIdentifier), out var userId);
        var permissions = await rolesProvider.GetPermissionsAsync(userId);
        principal.AddIdentity(new ClaimsIdentity(permissions.Select(p => new Claim(PermissionAuthorizationHandler.ClaimType, p))));
    }
}
