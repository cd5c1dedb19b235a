using MediatR;
using LANBERO.Shared.DTOs.Stripe;

namespace LANBERO.Application.Web.UseCases.Payments.Stripe.Commands;

public class InitializePaymentCommand : IRequest<PaymentSessionResponse>
{
    public Guid SessionId { get; set; }
    public Guid OrgId { get; set; }
}
