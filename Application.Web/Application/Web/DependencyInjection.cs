/*
 * Registers the MediatR handlers found in this assembly, the local event bus and response
 * compression.
 */
using LANBERO.Application.Common.EventBus;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace LANBERO.Application.Web;

public static class DependencyInjection
{
    public static IServiceCollection AddWebApplicationServices(this IServiceCollection services)
    {
        services.AddMediatR(config => config.RegisterServicesFromAssembly(typeof(DependencyInjection).Assembly));
        // The bus is a singleton, so its subscription table lasts for the lifetime of the
        // application.
        services.AddSingleton<IEventBus, LocalEventBus>();
        services.AddResponseCompression();
        return services;
    }
}
