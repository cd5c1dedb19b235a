/*
 * Hosted service that registers integration event handlers when the host starts. It subscribes
 * them in two places: IEventBus for local dispatch and EventMapping for the Hangfire path. It then
 * adds every handler type found by reflection to EventMapping, and it disposes the event bus on
 * stop. Both dependencies are constructor-injected, so the container must provide them for the
 * host to start.
 */
using System.Reflection;
using Microsoft.Extensions.Hosting;
using LANBERO.Application.Common.EventBus;
using LANBERO.Application.HangFireEvents.Common.Events;
using LANBERO.Application.Web.Common.Events;
using LANBERO.Application.Web.Common.Events.Handlers;
using LANBERO.Domain.Common;
using LANBERO.Web.IntegrationEventHandlers;

namespace LANBERO.Web.Services;

public class IntegrationEventService : IHostedService
{
    private readonly IEventBus _eventBus;
    private readonly EventMapping eventMapping;

    public IntegrationEventService(IEventBus eventBus, EventMapping eventMapping)
    {
        _eventBus = eventBus;
        this.eventMapping = eventMapping;
    }

    public async Task StopAsync(CancellationToken cancellationToken)
    {
        await _eventBus.DisposeAsync();
    }

    /// <summary>
    /// Four event/handler pairs are listed for both targets. The reflection scan below may
    /// subscribe the same pairs to EventMapping again; EventMapping decides how repeats are
    /// handled.
    /// </summary>
    public Task StartAsync(CancellationToken cancellationToken)
    {           
       // Local
       _eventBus.Subscribe<UserImportFileIntegrationEvent,
            UserImportFileIntegrationEventHandler>();

       _eventBus.Subscribe<OrganisationCreatedIntegrationEvent,
            OrganisationCreatedIntegrationEventHandler>();

       _eventBus.Subscribe<ResetCodeGeneratedIntegrationEvent,
            ResetCodeGeneratedIntegratedEventHandler>();

       _eventBus.Subscribe<UserCreatedIntegrationEvent,
            UserCreatedIntegrationEventHandler>();


       // Hangfire 
       eventMapping.Subscribe<UserImportFileIntegrationEvent,
            UserImportFileIntegrationEventHandler>();

       eventMapping.Subscribe<OrganisationCreatedIntegrationEvent,
            OrganisationCreatedIntegrationEventHandler>();

       eventMapping.Subscribe<ResetCodeGeneratedIntegrationEvent,
            ResetCodeGeneratedIntegratedEventHandler>();

       eventMapping.Subscribe<UserCreatedIntegrationEvent,
            UserCreatedIntegrationEventHandler>();



 var assemblyWeb = Assembly.GetExecutingAssembly();
        // Loading by name throws if the Application.Web assembly cannot be found, which fails host
        // startup.
        var assemblyWebApp = Assembly.Load("Application.Web");

        var assemblies = new[] { assemblyWeb, assemblyWebApp };

        var handlers = assemblies
            .SelectMany(a => a.GetTypes())
            .Where(x => x.GetInterfaces().Any(i => i.IsGenericType &&
             i.GetGenericTypeDefinition() == typeof(IIntegrationEventHandler<>)))
            .ToList();

        foreach (var handler in handlers)
        {
            // generic interface IIntegrationEventHandler<> -> e.g. INotificationHandler<EventName>
            var interfaceType = handler.GetInterfaces()
                .FirstOrDefault(x => x.IsGenericType && x.GetGenericTypeDefinition() == typeof(
                        IIntegrationEventHandler<>));

            if (interfaceType is not null)
            {
                // Only the first matching IIntegrationEventHandler<> interface is used. For
                // example, IIntegrationEventHandler<UserCreatedIntegrationEvent> yields
                // UserCreatedIntegrationEvent, and a type that handles two events is subscribed
                // for the first one only.
                var mediatrGenericType = interfaceType.GetGenericArguments()[0];

                eventMapping.Subscribe(mediatrGenericType, handler);
            }
        }

        return Task.CompletedTask;
    }
}
