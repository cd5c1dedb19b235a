/*
 * Defines integration events, each with a fresh Guid id, and a handler contract per event type. It
 * also defines a base entity that buffers the events it raises, and the outbox row that stores one
 * event serialized under its type name.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace LANBERO.Domain.Common;

public abstract class IntegrationEvent
{
    public Guid Id { get; set; } = Guid.NewGuid();
}

public interface IIntegrationEventHandler<in T> where T : IntegrationEvent
{
    Task HandleAsync(T @event);
}

public abstract class BaseEntity
{
    public Guid Id { get; set; } = Guid.NewGuid();

    /// <summary>
    /// NotMapped keeps buffered events out of the schema; the save interceptor drains them.
    /// </summary>
    [NotMapped]
    public List<IntegrationEvent> IntegrationEvents { get; } = new();
}

public class IntegrationOutBox
{
    public Guid Id { get; set; }
    public string Type { get; set; }
    public string Data { get; set; }
    public bool Completed { get; set; }
    public DateTime CreatedAt { get; set; } = DateTime.UtcNow;
}
