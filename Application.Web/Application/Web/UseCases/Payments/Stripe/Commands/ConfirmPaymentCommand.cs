using MediatR;
using LANBERO.Shared.DTOs.Stripe;

namespace LANBERO.Application.Web.UseCases.Payments.Stripe.Commands;

public class ConfirmPaymentCommand : IRequest
{
    public PaymentSessionStatusRequest PaymentSession { get; set; }
    public Guid UserId { get; set; }
    public Guid OrgId { get; set; }
}
