/*
 * Maps each event type to the set of handler types that handle it, and dispatches an event to
 * those handlers. Subscribe fills the table under a lock, and the HashSet ignores a handler that
 * is registered twice. HandleAsync finds the handlers by the event's runtime type and builds each
 * one from the service provider it is given.
 */
using LANBERO.Domain.Common;
using Microsoft.Extensions.DependencyInjection;

namespace LANBERO.Application.HangFireEvents.Common.Events;

public class EventMapping
{
    protected readonly Dictionary<Type, HashSet<Type>> Handlers = new();

    public void Subscribe<TEvent, THandler>() where TEvent : IntegrationEvent where THandler : IIntegrationEventHandler<TEvent> =>
        Subscribe(typeof(TEvent), typeof(THandler));

    public void Subscribe(Type eventType, Type handlerType)
    {
        lock (Handlers)
        {
            if (!Handlers.TryGetValue(eventType, out var handlers)) Handlers[eventType] = handlers = new();
            handlers.Add(handlerType);
        }
    }

    /// <summary>
    /// Matches on the simple type name only. If two keys share a name, whichever the dictionary
    /// enumerates first is returned. An unknown name returns null.
    /// </summary>
    public Type FindEventType(string name) => Handlers.Keys.FirstOrDefault(t => t.Name == name);

    public async Task HandleAsync(IServiceProvider services, IntegrationEvent @event)
    {
        if (!Handlers.TryGetValue(@event.GetType(), out var handlers)) return;
        // HandleAsync is resolved by reflection on the closed interface type, because the event's
        // static type here is only the IntegrationEvent base.
        var handle = typeof(IIntegrationEventHandler<>).MakeGenericType(@event.GetType()).GetMethod("HandleAsync");
        foreach (var type in handlers)
        {
            // Handlers run one at a time, in set order. An exception escapes at once, so the
            // handlers after the failing one do not run for this event.
            await (Task)handle.Invoke(ActivatorUtilities.CreateInstance(services, type), new object[] { @event });
        }
    }
}
