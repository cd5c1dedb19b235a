/*
 * Issues a token for a new random user id with an empty email and an empty organisation id,
 * without reading or writing any data.
 */
using JWTTokenHelper;
using LANBERO.Application.Common.Providers;
using LANBERO.Domain.ValueObjects;
using MediatR;

namespace LANBERO.Application.Web.UseCases.Users.Authenticate.First;

public class IntSignupCommand : IRequest<UserToken>
{
}

public class IntSignupCommandHandler(IJwtConfigProvider jwtConfig) : IRequestHandler<IntSignupCommand, UserToken>
{
    public Task<UserToken> Handle(IntSignupCommand request, CancellationToken cancellationToken) =>
        Task.FromResult(jwtConfig.CreateToken(Guid.NewGuid(), "", Guid.Empty));
}
