/*
 * Outbox save interceptor. Before an async save, each tracked entity's pending events become
 * IntegrationOutBox rows written in the same save. After the save succeeds, those events are
 * published on the event bus. The saved list is instance state shared by the two callbacks. Only
 * the async save path is overridden.
 */
using System.Text.Json;
using LANBERO.Application.Common.EventBus;
using LANBERO.Domain.Common;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace LANBERO.SQL.Persistence.Web.Data.Intercptors;

public class DispatchDomainEventsInterceptor(IEventBus eventBus) : SaveChangesInterceptor
{
    private readonly List<IntegrationEvent> saved = new();

    public override ValueTask<InterceptionResult<int>> SavingChangesAsync(DbContextEventData eventData,
        InterceptionResult<int> result, CancellationToken cancellationToken = default)
    {
        var context = eventData.Context;
        // ToList snapshots the entries first, because context.Add below changes the tracker while
        // the loop runs.
        foreach (var entity in context.ChangeTracker.Entries<BaseEntity>().Select(e => e.Entity).ToList())
        {
            foreach (var @event in entity.IntegrationEvents)
            {
                context.Add(new IntegrationOutBox
                {
                    Id = @event.Id, Type = @event.GetType().Name, Data = JsonSerializer.Serialize(@event, @event.GetType())
                });
                saved.Add(@event);
            }

            // Clearing keeps a later save from writing the same events again.
            entity.IntegrationEvents.Clear();
        }

        return base.SavingChangesAsync(eventData, result, cancellationToken);
    }

    public override async ValueTask<int> SavedChangesAsync(SaveChangesCompletedEventData eventData, int result,
        CancellationToken cancellationToken = default)
    {
        var events = saved.ToList();
        saved.Clear();
        foreach (var @event in events)
        {
            await eventBus.PublishAsync(@event);
        }

        return result;
    }
}
