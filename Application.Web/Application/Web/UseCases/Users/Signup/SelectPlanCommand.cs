using MediatR;
using LANBERO.Shared.Enums;

namespace LANBERO.Application.Web.UseCases.Users.Signup;

public class SelectPlanCommand : IRequest<Guid>
{
    public Guid OrgId { get; set; }
    public Guid PlanId { get; set; }
    public BillingCycle Cycle { get; set; }
}
