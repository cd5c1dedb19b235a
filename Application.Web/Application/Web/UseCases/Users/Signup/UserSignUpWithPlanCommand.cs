using MediatR;
using LANBERO.Domain.ValueObjects;

namespace LANBERO.Application.Web.UseCases.Users.Signup;

public class UserSignUpWithPlanCommand : IRequest<UserToken>
{
    public string Email { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Password { get; set; }
    public string OrganisationName { get; set; }
    public Guid PlanId { get; set; }
}
