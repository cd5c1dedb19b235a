/*
 * Startup helpers that bind an options type to the configuration section named after it, prefix
 * every controller route, register a Swagger document and turn on response compression.
 * RoutePrefixConvention runs once over the application model and combines the prefix with each
 * controller selector's route.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.OpenApi;

namespace LANBERO.PresentationShared.Extensions;

public static class WebExtensions
{
    /// <summary>
    /// The section name is the short type name, so AddSection&lt;SendGridConfig&gt; reads the
    /// SendGridConfig section.
    /// </summary>
    public static void AddSection<T>(this IServiceCollection services, IConfiguration configuration) where T : class =>
        services.Configure<T>(configuration.GetSection(typeof(T).Name));

    public static void UseGeneralRoutePrefix(this MvcOptions options, string prefix) =>
        options.Conventions.Add(new RoutePrefixConvention(new AttributeRouteModel(new RouteAttribute(prefix))));

    public static void ConfigureSwagger(this IServiceCollection services) =>
        services.AddSwaggerGen(options => options.SwaggerDoc("v1", new OpenApiInfo { Title = "Back end API", Version = "v1" }));

    public static void UseCompressionMiddleware(this IApplicationBuilder app) => app.UseResponseCompression();
}

public class RoutePrefixConvention(AttributeRouteModel prefix) : IApplicationModelConvention
{
    public void Apply(ApplicationModel application)
    {
        foreach (var selector in application.Controllers.SelectMany(c => c.Selectors))
        {
            // With a prefix such as api/v1 and a controller route of tenants the result is
            // api/v1/tenants; a selector with no route of its own gets the prefix alone.
            selector.AttributeRouteModel = AttributeRouteModel.CombineAttributeRouteModel(prefix, selector.AttributeRouteModel);
        }
    }
}
