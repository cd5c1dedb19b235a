using MediatR;
using LANBERO.Application.Web.UseCases.Users.Authenticate.DTO;
using LANBERO.Domain.ValueObjects;

namespace LANBERO.Application.Web.UseCases.Users.Authenticate.First;

public class UserRegistrationTokenQuery : IRequest<UserToken>
{
    public UserCredentialDTO UserCredential { get; set; }
}
