/*
 * Sends email for integration events. The base handler loads the outbox row whose key is the event
 * Id. It returns early if the row is missing or already completed, so the local bus and the minute
 * sweep cannot both send the same mail once the row is marked. Otherwise it sends the mail, sets
 * Completed and saves. Each subclass only composes the recipient, subject and body from its event.
 * If sending throws, the row stays open for a later sweep.
 */
using LANBERO.Application.Common;
using LANBERO.Domain.Common;
using LANBERO.Infrastructure;

namespace LANBERO.Application.Web.Common.Events.Handlers;

public abstract class EmailEventHandler<T>(IUnitOfWork unitOfWork, EmailSender emailSender) : IIntegrationEventHandler<T>
    where T : IntegrationEvent
{
    protected abstract (string To, string Subject, string Text) Compose(T @event);

    public async Task HandleAsync(T @event)
    {
        // The event Id must equal the outbox row's key, otherwise the handler finds nothing and
        // sends nothing.
        var outBox = await unitOfWork.GetRepository<IntegrationOutBox>().SingleAsync(@event.Id);
        if (outBox is null || outBox.Completed) return;

        var (to, subject, text) = Compose(@event);
        await emailSender.SendAsync(to, subject, text);

        // The row is marked only after a successful send, and the flag is persisted through the
        // same unit of work.
        outBox.Completed = true;
        await unitOfWork.SaveChangesAsync();
    }
}

public class OrganisationCreatedIntegrationEventHandler(IUnitOfWork unitOfWork, EmailSender emailSender)
    : EmailEventHandler<OrganisationCreatedIntegrationEvent>(unitOfWork, emailSender)
{
    protected override (string, string, string) Compose(OrganisationCreatedIntegrationEvent @event) =>
        (@event.Email, "Activate your account",
            $"Hello {@event.FirstName}, {@event.OrganisationName} is registered. Your one-time code is {@event.OtpCode}.");
}

public class UserCreatedIntegrationEventHandler(IUnitOfWork unitOfWork, EmailSender emailSender)
    : EmailEventHandler<UserCreatedIntegrationEvent>(unitOfWork, emailSender)
{
    protected override (string, string, string) Compose(UserCreatedIntegrationEvent @event) =>
        (@event.Email, "Your account was created",
            $"Hello {@event.FirstName}, an account was made for you. Your one-time code is {@event.OtpCode}.");
}

public class ResetCodeGeneratedIntegratedEventHandler(IUnitOfWork unitOfWork, EmailSender emailSender)
    : EmailEventHandler<ResetCodeGeneratedIntegrationEvent>(unitOfWork, emailSender)
{
    protected override (string, string, string) Compose(ResetCodeGeneratedIntegrationEvent @event) =>
        (@event.Email, "Your reset code", $"Your reset code is {@event.Code}.");
}
