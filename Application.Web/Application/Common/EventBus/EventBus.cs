/*
 * Runs integration event handlers in two ways. LocalEventBus handles an event at once inside a new
 * DI scope. IntegratedEventMediator is the periodic sweep that replays outbox rows that are still
 * not completed. Both dispatch through EventMapping's type-to-handler table, and both log a
 * handler failure instead of throwing. The local bus has its own table, inherited from
 * EventMapping, so it only knows the subscriptions made on it.
 */
using System.Text.Json;
using LANBERO.Application.HangFireEvents.Common.Events;
using LANBERO.Domain.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace LANBERO.Application.Common.EventBus;

public interface IEventBus : IAsyncDisposable
{
    void Subscribe<TEvent, THandler>() where TEvent : IntegrationEvent where THandler : IIntegrationEventHandler<TEvent>;
    Task PublishAsync(IntegrationEvent @event);
}

public class LocalEventBus(IServiceScopeFactory scopeFactory, ILogger<LocalEventBus> logger) : EventMapping, IEventBus
{
    public async Task PublishAsync(IntegrationEvent @event)
    {
        // The scope is disposed when the method returns, after every handler has finished, so
        // scoped services such as the unit of work last for the whole dispatch.
        using var scope = scopeFactory.CreateScope();
        try
        {
            await HandleAsync(scope.ServiceProvider, @event);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "{Event} {Id} failed; the Hangfire job retries it", @event.GetType().Name, @event.Id);
        }
    }

    public ValueTask DisposeAsync()
    {
        // Disposing empties the subscription table, so any later PublishAsync finds no handlers
        // and returns silently.
        Handlers.Clear();
        return ValueTask.CompletedTask;
    }
}

public class IntegratedEventMediator(IUnitOfWork unitOfWork, EventMapping eventMapping, IServiceProvider services, ILogger<IntegratedEventMediator> logger)
{
    public async Task PublishPendingEventsAsync()
    {
        // Rows younger than a minute are still in the hands of the local bus.
        var before = DateTime.UtcNow.AddMinutes(-1);
        var rows = await unitOfWork.GetRepository<IntegrationOutBox>().Query()
            .Where(r => !r.Completed && r.CreatedAt < before).ToListAsync();
        foreach (var row in rows)
        {
            // The lookup uses the stored simple class name. A row whose name matches no subscribed
            // type is skipped, stays incomplete and is read again on every run.
            var type = eventMapping.FindEventType(row.Type);
            try
            {
                if (type != null) await eventMapping.HandleAsync(services, (IntegrationEvent)JsonSerializer.Deserialize(row.Data, type));
            }
            catch (Exception ex)
            {
                // A failed row is only logged. The loop goes on to the next row and the failed one
                // is picked up again on the next run.
                logger.LogError(ex, "{Event} {Id} failed", row.Type, row.Id);
            }
        }
    }
}
