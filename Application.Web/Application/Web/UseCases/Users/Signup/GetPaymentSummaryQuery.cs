using MediatR;
using LANBERO.Shared.DTOs.Stripe;

namespace LANBERO.Application.Web.UseCases.Users.Signup;

public class GetPaymentSummaryQuery : IRequest<PaymentSummaryResponse>
{
    public Guid OrgId { get; set; }
    public Guid SessionId { get; set; }
}
