/*
 * Startup hook that hands the app's IHttpContextAccessor to HttpContextProvider; the provider's
 * accessor stays null until this runs.
 */
using LANBERO.Domain.Service.Providers.Http;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace LANBERO.Domain.Service.Extensions;

public static class HttpContextExtensions
{
    public static void UseStaticHttpContext(this IApplicationBuilder app) =>
        HttpContextProvider.Configure(app.ApplicationServices.GetRequiredService<IHttpContextAccessor>());
}
