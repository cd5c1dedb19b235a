/*
 * Issues a token after the shared credential check. An unknown email returns null and a wrong
 * password throws. Unlike the login handler, it does not check the activation status, so an
 * account still waiting for its code can receive a token.
 */
using JWTTokenHelper;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Providers;
using LANBERO.Application.Web.UseCases.Users.Authenticate;
using LANBERO.Application.Web.UseCases.Users.Authenticate.DTO;
using LANBERO.Domain.ValueObjects;
using MediatR;

namespace LANBERO.Application.Web.UseCases.Users.Authenticate.First;

public class UserRegistrationTokenQuery : IRequest<UserToken>
{
    public UserCredentialDTO UserCredential { get; set; }
}

public class UserRegistrationTokenQueryHandler(IUnitOfWork unitOfWork, IJwtConfigProvider jwtConfig)
    : IRequestHandler<UserRegistrationTokenQuery, UserToken>
{
    public async Task<UserToken> Handle(UserRegistrationTokenQuery request, CancellationToken cancellationToken)
    {
        var user = await AuthenticateUserCommandHandler.FindUserAsync(unitOfWork, request.UserCredential);
        return user is null ? null : jwtConfig.CreateToken(user.Id, user.Email, user.OrganisationId);
    }
}
