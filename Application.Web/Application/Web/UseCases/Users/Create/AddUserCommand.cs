using MediatR;

namespace LANBERO.Application.Web.UseCases.Users.Create;

public class AddUserCommand : IRequest<Guid>
{
    public Guid AdminUserId { get; set; }
    public string Email { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public Guid OrgId { get; set; }
    public Guid Id { get; set; }
}
