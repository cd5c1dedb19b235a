/*
 * Returns the plan name, cycle, amount and plan features for a pending subscription in the
 * caller's organisation. The values are built in the query. NotFoundException is thrown when
 * nothing matches. SessionId is the subscription's own id.
 */
using LANBERO.Application.Common;
using LANBERO.Application.Common.Exceptions;
using LANBERO.Domain.Entities;
using LANBERO.Shared.DTOs.Stripe;
using LANBERO.Shared.Models;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace LANBERO.Application.Web.UseCases.Users.Signup;

public class GetPaymentSummaryQuery : IRequest<PaymentSummaryResponse>
{
    public Guid OrgId { get; set; }
    public Guid SessionId { get; set; }
}

public class GetPaymentSummaryQueryHandler(IUnitOfWork unitOfWork) : IRequestHandler<GetPaymentSummaryQuery, PaymentSummaryResponse>
{
    public async Task<PaymentSummaryResponse> Handle(GetPaymentSummaryQuery request, CancellationToken cancellationToken) =>
        await unitOfWork.GetRepository<Subscription>().Query()
            .Where(s => s.Id == request.SessionId && s.OrganisationId == request.OrgId)
            .Select(s => new PaymentSummaryResponse { PlanName = s.Plan.Name, Cycle = s.Cycle, Amount = s.Amount, Features = new Features(s.Plan.Features) })
            .SingleOrDefaultAsync(cancellationToken)
        ?? throw new NotFoundException($"Payment session {request.SessionId} was not found.");
}
