using MediatR;

namespace LANBERO.Application.Web.UseCases.Users.Signup;

public class UserSignup : IRequest<Guid>
{
    public string Email { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Password { get; set; }
    public string OrganisationName { get; set; }
}
