/*
 * Starts a one-off Stripe Checkout payment for a pending subscription. It loads the subscription
 * with its plan, scoped to the caller's organisation. It creates a session with a single USD line
 * item priced at the subscription amount, records the Stripe session id on the subscription for
 * the confirmation step, and returns that id with the hosted payment URL.
 */
using LANBERO.Application.Common;
using LANBERO.Application.Common.Exceptions;
using LANBERO.Domain.Entities;
using LANBERO.Shared.DTOs.Stripe;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Stripe;
using Subscription = LANBERO.Domain.Entities.Subscription;
using Stripe.Checkout;

namespace LANBERO.Application.Web.UseCases.Payments.Stripe.Commands;

public class InitializePaymentCommand : IRequest<PaymentSessionResponse>
{
    public Guid SessionId { get; set; }
    public Guid OrgId { get; set; }
}

public class InitializePaymentCommandHandler(IUnitOfWork unitOfWork, IStripeClient stripeClient, IConfiguration configuration)
    : IRequestHandler<InitializePaymentCommand, PaymentSessionResponse>
{
    public async Task<PaymentSessionResponse> Handle(InitializePaymentCommand request, CancellationToken cancellationToken)
    {
        // SessionId here is the subscription's own Id, as returned when a plan is selected. It is
        // not a Stripe id.
        var subscription = await unitOfWork.GetRepository<Subscription>().Query().Include(s => s.Plan)
            .SingleOrDefaultAsync(s => s.Id == request.SessionId && s.OrganisationId == request.OrgId, cancellationToken)
            ?? throw new NotFoundException($"Payment session {request.SessionId} was not found.");

        // Success and cancel both return to the same configured URL.
        var checkout = await new SessionService(stripeClient).CreateAsync(new SessionCreateOptions
        {
            Mode = "payment",
            ClientReferenceId = subscription.Id.ToString(),
            SuccessUrl = configuration["Stripe:ReturnUrl"],
            CancelUrl = configuration["Stripe:ReturnUrl"],
            LineItems = new List<SessionLineItemOptions>
            {
                new()
                {
                    Quantity = 1,
                    PriceData = new SessionLineItemPriceDataOptions
                    {
                        Currency = "usd",
                        UnitAmount = (long)(subscription.Amount * 100),
                        ProductData = new SessionLineItemPriceDataProductDataOptions { Name = $"{subscription.Plan.Name} ({subscription.Cycle})" }
                    }
                }
            }
        }, cancellationToken: cancellationToken);

        // Each call creates a new Stripe session and overwrites the stored id, so only the latest
        // session can be confirmed.
        subscription.StripeSessionId = checkout.Id;
        await unitOfWork.SaveChangesAsync(cancellationToken);
        return new PaymentSessionResponse { SessionId = checkout.Id, Url = checkout.Url };
    }
}
