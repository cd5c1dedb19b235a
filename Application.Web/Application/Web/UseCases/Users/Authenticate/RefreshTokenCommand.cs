using MediatR;
using LANBERO.Domain.ValueObjects;

namespace LANBERO.Application.Web.UseCases.Users.Authenticate;

public class RefreshTokenCommand : IRequest<UserToken>
{
    public string EmailAddress { get; set; }
    public Guid OrganisationId { get; set; }
    public string Token { get; set; }
    public Guid UserId { get; set; }
}
