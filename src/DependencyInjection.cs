/*
 * Extension methods that set up the web host in two phases. RegisterWeb runs on the
 * WebApplicationBuilder before Build: it reads configuration and registers authentication,
 * permission policies, MVC controllers, API versioning, persistence and the optional event
 * services. It then hands the database callback and the SiteSettings:EnableEvents flag to the
 * private AddWebServices. SeedDataBase, UseWebAuth and UseWeb run on the built WebApplication to
 * prepare the database and add middleware. UseWeb ends with UseRouting, so middleware added after
 * it runs once an endpoint has been selected.
 */
using System.Reflection;
using JWTTokenHelper;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.HttpsPolicy;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Authorization;
using Microsoft.AspNetCore.Mvc.Controllers;
using Asp.Versioning;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Options;
using SQL.Persistence;
using SQL.Persistence.Data.Models;
using LANBERO.SQL.Persistence.Web;
using LANBERO.SQL.Persistence.Web.Data.Intercptors;
using LANBERO.Application.HangFireEvents;
using LANBERO.Application.Web;
using LANBERO.Application.Common.Providers;
using LANBERO.Domain.Service.Extensions;
using LANBERO.Domain.Web.Extensions;
using LANBERO.Domain.Web.Registration;
using LANBERO.Infrastructure;
using LANBERO.Infrastructure.Emails.Models;
using LANBERO.PresentationShared.Extensions;
using LANBERO.PresentationShared.Middlewares;
using LANBERO.PresentationShared.Providers;
using LANBERO.PresentationShared.Services;
using LANBERO.Shared.Authorization;
using LANBERO.Shared.Enums;
using LANBERO.Web.Filters;
using LANBERO.Web.Providers;
using LANBERO.Web.Providers.Features;
using LANBERO.Web.Services;

namespace LANBERO.Web;

public static class DependencyInjection
{
    public static void RegisterWeb(
        this WebApplicationBuilder builder,
        Action<DbConfig, DbContextOptionsBuilder<DbContextBase>>? configureDb = null
    )
    {
        //This is required for alot of env secrets to kick in
        builder.Configuration.AddEnvironmentVariables();

        // Runs after the environment-variable source is added, so Hangfire and the sections bound
        // below see values supplied by environment variables.
        builder.Services.ConfigureHangfire(builder.Configuration);

        builder.Services.AddSection<JwtConfig>(builder.Configuration);
        builder.Services.AddSection<SendGridConfig>(builder.Configuration);

        builder.AddSmartAuthenticationService();

        // Each named policy holds a PermissionRequirement built from PermissionType names.
        // PermissionAuthorizationHandler decides whether a user needs all of the listed names or
        // only one of them.
        builder.Services.AddAuthorization(options =>
        {
            options.AddPolicy("RequireSubscriber",
                policy =>
                    policy.Requirements.Add(
                        new PermissionRequirement(PermissionType.SubscriptionManagement
                            .Name)));
            options.AddPolicy("RequireAdmin",
                policy => policy.Requirements.Add(
                            new PermissionRequirement(
                                PermissionType.UserManagement
                                    .Name, PermissionType.RBAC.Name)));
            options.AddPolicy("RequireSuperAdmin",
                            policy => policy.Requirements.Add(
                                new PermissionRequirement(
                                    PermissionType.SiteManagement
                                        .Name, PermissionType.SuperUser.Name)));
        });

        // Registered as a singleton, so one handler instance serves every authorization check for
        // the app's lifetime.
        builder.Services.AddSingleton<IAuthorizationHandler,
            PermissionAuthorizationHandler>();

        builder.Services.AddLogging();

        builder.Services.AddHttpContextAccessor();

        // These options set the preload and subdomain flags and a 120-day max-age for the HSTS
        // middleware. UseWeb also writes a Strict-Transport-Security header directly, with its own
        // max-age.
        builder.Services.AddHsts(options =>
        {
            options.Preload = true;
            options.IncludeSubDomains = true;
            options.MaxAge = TimeSpan.FromDays(120);
        });

        builder.Services.AddCors();

        builder.Services.Configure<RouteOptions>(option =>
        {
            option.LowercaseUrls = true;
            option.LowercaseQueryStrings = true;
        });

        builder.Services.AddScoped<RolesProvider>();
        builder.Services.AddScoped<ICustomClaims, CustomClaims>();

        // Raises the multipart body limit far above the framework default, so large uploads are
        // not rejected while forms are read.
        builder.Services.Configure<FormOptions>(options =>
        {
            options.MultipartBodyLengthLimit = 123_347_834_783;
        });

        // A missing or unparsable value leaves enableEvents false, and the two integration-event
        // hosted services are then not registered.
        bool.TryParse(builder.Configuration["SiteSettings:EnableEvents"], out bool enableEvents);
        builder.Services.AddWebServices(configureDb, enableEvents);
    }

    /// <summary>
    ///     Migrates the DB
    /// </summary>
    public static void SeedDataBase(
        this WebApplication app,
        WebApplicationBuilder builder
    )
    {
        // A new scope is created so the context is resolved and disposed outside any request; both
        // the scope and the context are released when the method returns.
        using var scope = app.Services.GetRequiredService<IServiceScopeFactory>().CreateScope();

        using var context = scope.ServiceProvider.GetService<DbContextBase>();

        // Only a value that parses as true selects migrations; a missing or invalid value falls
        // through to EnsureCreated.
        bool.TryParse(builder.Configuration["SiteSettings:UseSqlServer"], out bool useSql);

        if (context != null)
        {
            if (useSql)
            {
                // Migrate creates the database when it does not exist, with its migrations history.
                // The returned list is not used; Migrate applies any pending migrations itself.
                context.Database.GetPendingMigrations();

                context.Database.Migrate();
            }
            else
            {
                // EnsureCreated builds the schema straight from the model, without a migrations
                // history, and does nothing if the database already exists. This suits the
                // in-memory fallback.
                context.Database.EnsureCreated();
            }
        }
    }

    /// <summary>
    /// The order matters: authentication comes first, then the custom claims middleware, then
    /// authorization. This places the claims middleware after the user is established and before
    /// any policy is evaluated.
    /// </summary>
    public static void UseWebAuth(
        this WebApplication app
    )
    {
        //Authentication first
        app.UseAuthentication();
        app.UseMiddleware<CustomClaimsMiddleware>();
        app.UseAuthorization();

        app.UseCompressionMiddleware();
    }

    /// <summary>
    ///     Adds Global Middleware used in the MVC pipeline
    /// </summary>
    /// <param name="app">This MUST be ONLY type WebApplication</param>
    public static void UseWeb(
        this WebApplication app
    )
    {
        app.UseCookiePolicy();
        app.UseHttpsRedirection();

        // Inline middleware that sets the security headers before calling next, so they are in
        // place before any later component starts writing the response.
        app.Use((ctx, next) =>
        {
            var headers = ctx.Response.Headers;

            // The CSP and HSTS headers are removed first, so the TryAdd calls below always write
            // this method's values for them. TryAdd never overwrites, so the other headers keep
            // any value already present.
            headers.Remove("Content-Security-Policy");
            headers.Remove("X-Content-Security-Policy");
            headers.Remove("Strict-Transport-Security");

            var referrerPolicy = "no-referrer";
            var permissions = "geolocation=(self), microphone=()";

            headers.TryAdd("X-Frame-Options", "SAMEORIGIN");
            headers.TryAdd("X-XSS-Protection", "1; mode=block");
            headers.TryAdd("X-Content-Type-Options", "nosniff");
            headers.TryAdd("Referrer-Policy", referrerPolicy);
            headers.TryAdd("Strict-Transport-Security",
                "max-age=31536000; includeSubDomains; preload");
            headers.TryAdd("Permissions-Policy", permissions);

            headers.Remove("X-Powered-By");
            headers.Remove("x-aspnet-version");

            var config = app.Configuration;
            bool.TryParse(config["CSP:DisableStrict"], out bool disableCsp);

            var src = config["CSP:Default:Src"];
            var imgSrc = config["CSP:Img:Src"];
            var frameSrc = config["CSP:Frame:Src"];
            var connectSrc = config["CSP:Connect:Src"];
            var fontSrc = config["CSP:Font:Src"];
            var styleSrc = config["CSP:Style:Src"];
            var scriptSrc = $"{config["CSP:Script:Src"]} {(disableCsp ? string.Empty : "")}";

            var obj = "object-src 'none'; frame-ancestors 'none'; sandbox allow-forms allow-same-origin allow-scripts;";
            // The policy is built by concatenation, and any CSP key that is unset interpolates as
            // empty. For example, with no CSP:Img:Src the directive becomes "img-src https: data:
            // ;". The default-src directive is followed by the fixed object-src, frame-ancestors
            // and sandbox directives.
            var policy = $"default-src 'self' https: {src}; {obj}";
            policy+= $"script-src https: blob: data: 'unsafe-eval' 'unsafe-inline' 'self' {scriptSrc};";
            policy+= $"img-src https: data: {imgSrc};";
            policy+= $"frame-src 'self' {frameSrc};";
            policy+= $"connect-src 'self' {connectSrc} data: blob:;";
            policy+= $"font-src 'self' {fontSrc};";
            policy+= $"style-src 'self' 'unsafe-inline' {styleSrc};";
            policy += "upgrade-insecure-requests; ";

            headers.TryAdd("Content-Security-Policy", policy);
            headers.TryAdd("X-Content-Security-Policy", policy);

            return next();
        });

        app.UseStaticFiles();
        // The folder is created when missing because PhysicalFileProvider needs an existing root
        // directory and throws without one.
        if (!Directory.Exists(Path.Combine(app.Environment.ContentRootPath,
                ".well-known")))
        {
            Directory.CreateDirectory(Path.Combine(app.Environment.ContentRootPath,
                ".well-known"));
        }

        // ServeUnknownFileTypes serves files that have no known content-type mapping, such as
        // extensionless files in .well-known, instead of answering 404.
        app.UseStaticFiles(new StaticFileOptions()
        {
            FileProvider = new PhysicalFileProvider(
                Path.Combine(app.Environment.ContentRootPath, ".well-known")),
            RequestPath = new PathString("/.well-known"),
            ServeUnknownFileTypes = true
        });

        // Adds HttpContext to the static variable, this could be done in another middleware.              
        app.UseStaticHttpContext();

        // Hangfire
        app.ConfigureHangFireJobs();

        app.UseRouting();        
    }

    /// <summary>
    /// Continues RegisterWeb. When configureDb is null it is replaced by an in-memory setup, and
    /// enableEvents decides whether the two hosted event services are added.
    /// </summary>
    private static IServiceCollection AddWebServices(this IServiceCollection services,
        Action<DbConfig, DbContextOptionsBuilder<DbContextBase>>? configureDb = null,
        bool enableEvents = false
    )
    {
        services.AddScoped<IJwtConfigProvider, JwtConfigProvider>();

        services.Configure<RouteOptions>(options =>
        {
            options.LowercaseUrls = true;
            options.LowercaseQueryStrings = true;
        });

        #region Swagger

        services.ConfigureSwagger();
        services.AddEndpointsApiExplorer();

        #region Controllers

        // Adds a global AuthorizeFilter to every controller, requiring an authenticated user under
        // the Bearer scheme, and adds CustomExceptionFilterAttribute for exceptions.
        services.AddControllers(config =>
            {
                var policy = new AuthorizationPolicyBuilder("Bearer")
                    .RequireAuthenticatedUser()
                    .Build();
                // The prefix carries the {version:apiVersion} segment that
                // UrlSegmentApiVersionReader reads, giving routes such as api/v1/...
                config.UseGeneralRoutePrefix("api/v{version:apiVersion}");
                config.Filters.Add(new AuthorizeFilter(policy));
                config.Filters.Add(new CustomExceptionFilterAttribute());
            })
        .AddJsonOptions(options =>
          {
              options.JsonSerializerOptions.ReferenceHandler =
                  System.Text.Json.Serialization.ReferenceHandler.IgnoreCycles;
              options.JsonSerializerOptions.Converters.Add(
                  new Shared.Converters.FeaturesJsonConverter());
          })
        .AddMvcOptions(opts=> { })
        .ConfigureApplicationPartManager(mgr =>
          {
              // The default ControllerFeatureProvider is taken out and ServiceControllerProvider
              // is put in its place. The new provider excludes controllers by full type name.
              var controllerProvider = mgr.FeatureProviders
                  .OfType<ControllerFeatureProvider>()
                  .FirstOrDefault();
              if (controllerProvider != null)
              {
                  mgr.FeatureProviders.Remove(controllerProvider);
              }

              // Two of the three names are removed at once. The provider therefore receives a
              // one-element array holding CLIENT_CONTROLLER, and only that type is excluded.
              List<string> list = new()
              {
                    ServiceControllerProvider.CLIENT_CONTROLLER,
                    ServiceControllerProvider.ORGANISATION_CONTROLLER,
                    ServiceControllerProvider.USER_CONTROLLER
              };

              list.Remove(ServiceControllerProvider.USER_CONTROLLER);
              list.Remove(ServiceControllerProvider.ORGANISATION_CONTROLLER);

              mgr.FeatureProviders.Insert(0,
                  new ServiceControllerProvider(list.ToArray()));
          })
        .AddApplicationPart(Assembly.GetExecutingAssembly());
        #endregion

        // The version is read only from the URL segment. Requests without a version are treated as
        // 1.0, and supported versions are reported in response headers.
        services.AddApiVersioning(config =>
        {
            config.ReportApiVersions = true;
            config.ApiVersionReader = ApiVersionReader.Combine(
                new UrlSegmentApiVersionReader());
            config.DefaultApiVersion = new ApiVersion(1, 0);
            config.AssumeDefaultVersionWhenUnspecified = true;
        }).AddMvc();
        #endregion


        services.AddWebApplicationServices();

        // Seed Persistence
        if (configureDb is null)
        {
            // Fallback is an in-memory database named "cleanarchitecture", with
            // TransactionIgnoredWarning ignored so code that begins transactions does not throw.
            // Detailed errors and sensitive data logging are also enabled.
            configureDb = (config, options) =>
                options.UseInMemoryDatabase("cleanarchitecture")
                    .ConfigureWarnings(
                        x =>
                            x.Ignore(InMemoryEventId.TransactionIgnoredWarning))
                    .EnableDetailedErrors()
                    .EnableSensitiveDataLogging();
        }

        services.AddInfrastructureServices();

        services.AddScoped<ISaveChangesInterceptor, DispatchDomainEventsInterceptor>();

        services.AddPersistenceServices(configureDb);

        // Both hosted services are added only when SiteSettings:EnableEvents parsed as true.
        if (enableEvents)
        {
            services.AddHostedService<IntegrationEventService>();
            services.AddHostedService<IntegrationEventPublisher>();
        }

        return services;
    }
}
