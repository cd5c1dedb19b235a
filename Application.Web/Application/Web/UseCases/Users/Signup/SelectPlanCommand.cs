/*
 * Creates a pending subscription for an organisation and plan and returns its id, which the later
 * payment steps receive as SessionId. Both the plan and the organisation must exist, or
 * NotFoundException is thrown. The organisation is only checked, not changed. Each call adds a new
 * row.
 */
using LANBERO.Application.Common;
using LANBERO.Application.Common.Exceptions;
using LANBERO.Domain.Entities;
using LANBERO.Shared.Enums;
using MediatR;

namespace LANBERO.Application.Web.UseCases.Users.Signup;

public class SelectPlanCommand : IRequest<Guid>
{
    public Guid OrgId { get; set; }
    public Guid PlanId { get; set; }
    public BillingCycle Cycle { get; set; }
}

public class SelectPlanCommandHandler(IUnitOfWork unitOfWork) : IRequestHandler<SelectPlanCommand, Guid>
{
    public async Task<Guid> Handle(SelectPlanCommand request, CancellationToken cancellationToken)
    {
        var plan = await unitOfWork.GetRepository<Plan>().SingleAsync(request.PlanId)
            ?? throw new NotFoundException($"Plan {request.PlanId} was not found.");
        _ = await unitOfWork.GetRepository<Organisation>().SingleAsync(request.OrgId)
            ?? throw new NotFoundException($"Organisation {request.OrgId} was not found.");

        var session = new Subscription
        {
            OrganisationId = request.OrgId, PlanId = plan.Id, Cycle = request.Cycle,
            Amount = request.Cycle == BillingCycle.Yearly ? plan.YearlyPrice : plan.MonthlyPrice
        };
        unitOfWork.GetRepository<Subscription>().Add(session);
        await unitOfWork.SaveChangesAsync(cancellationToken);
        return session.Id;
    }
}
