using MediatR;
using LANBERO.Domain.ValueObjects;

namespace LANBERO.Application.Web.UseCases.Users.Authenticate.First;

public class IntSignupCommand : IRequest<UserToken>
{

}
