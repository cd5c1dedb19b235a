/*
 * Confirms a Stripe Checkout payment. It finds the caller's organisation subscription that carries
 * the session id, asks Stripe for that session, and requires the payment status "paid". It then
 * activates the subscription from now for one year if the cycle is Yearly, otherwise for one
 * month. Any failure throws before anything changes, so nothing is saved on error.
 */
using LANBERO.Application.Common;
using LANBERO.Application.Common.Exceptions;
using LANBERO.Domain.Entities;
using LANBERO.Domain.Exceptions;
using LANBERO.Shared.DTOs.Stripe;
using LANBERO.Shared.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Stripe;
using Subscription = LANBERO.Domain.Entities.Subscription;
using Stripe.Checkout;

namespace LANBERO.Application.Web.UseCases.Payments.Stripe.Commands;

public class ConfirmPaymentCommand : IRequest
{
    public PaymentSessionStatusRequest PaymentSession { get; set; }
    public Guid UserId { get; set; }
    public Guid OrgId { get; set; }
}

public class ConfirmPaymentCommandHandler(IUnitOfWork unitOfWork, IStripeClient stripeClient) : IRequestHandler<ConfirmPaymentCommand>
{
    public async Task Handle(ConfirmPaymentCommand request, CancellationToken cancellationToken)
    {
        var sessionId = request.PaymentSession?.SessionId;
        var subscription = await unitOfWork.GetRepository<Subscription>().Query()
            .SingleOrDefaultAsync(s => s.StripeSessionId == sessionId && s.OrganisationId == request.OrgId, cancellationToken)
            ?? throw new NotFoundException($"Payment session {sessionId} was not found.");

        var checkout = await new SessionService(stripeClient).GetAsync(sessionId, cancellationToken: cancellationToken);
        // This check comes before any field is changed, so an unpaid session leaves the
        // subscription untouched.
        if (checkout.PaymentStatus != "paid") throw new DomainException("The payment is not complete.");

        subscription.State = SubscriptionState.Active;
        subscription.StartDate = DateTime.UtcNow;
        // AddMonths clamps to the end of a shorter month. UtcNow is read again here, so EndDate
        // can differ from StartDate by a few ticks.
        subscription.EndDate = subscription.Cycle == BillingCycle.Yearly ? DateTime.UtcNow.AddYears(1) : DateTime.UtcNow.AddMonths(1);
        await unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
