/*
 * Adds permission claims to the user for authenticated requests only, then passes the request on.
 * The middleware must sit after authentication, or no user is authenticated yet.
 */
using LANBERO.PresentationShared.Services;
using Microsoft.AspNetCore.Http;

namespace LANBERO.PresentationShared.Middlewares;

public class CustomClaimsMiddleware(RequestDelegate next)
{
    public async Task InvokeAsync(HttpContext context, ICustomClaims customClaims)
    {
        if (context.User.Identity?.IsAuthenticated == true)
        {
            await customClaims.AddClaimsAsync(context.User);
        }

        await next(context);
    }
}
