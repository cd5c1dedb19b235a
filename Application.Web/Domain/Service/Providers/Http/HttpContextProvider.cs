/*
 * Static access to the current request's HttpContext, and to the user id and organisation id
 * claims, parsed as Guids from the user's identity.
 */
using System.Security.Claims;
using JWTTokenHelper;
using Microsoft.AspNetCore.Http;

namespace LANBERO.Domain.Service.Providers.Http;

public static class HttpContextProvider
{
    private static IHttpContextAccessor accessor;

    public static HttpContext Current => accessor.HttpContext;

    public static void Configure(IHttpContextAccessor httpContextAccessor) => accessor = httpContextAccessor;

    public static Guid GetId() => ClaimId(ClaimTypes.NameIdentifier);

    public static Guid GetOrganisationId() => ClaimId(TokenHelper.GroupClaim);

    private static Guid ClaimId(string type)
    {
        // A missing or unparsable claim leaves id as Guid.Empty instead of throwing.
        Guid.TryParse(Current.User.Identity?.GetValue(type), out var id);
        return id;
    }
}
