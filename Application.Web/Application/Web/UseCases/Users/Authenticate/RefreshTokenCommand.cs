/*
 * Issues a fresh token only when a stored user matches the given id, email and organisation
 * exactly. Otherwise it returns null. If the stored email or organisation has changed since the
 * last token, the refresh returns null.
 */
using JWTTokenHelper;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Providers;
using LANBERO.Domain.ValueObjects;
using LANBERO.Domain.Web.Entities.UserAggregate;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace LANBERO.Application.Web.UseCases.Users.Authenticate;

public class RefreshTokenCommand : IRequest<UserToken>
{
    public string EmailAddress { get; set; }
    public Guid OrganisationId { get; set; }
    public string Token { get; set; }
    public Guid UserId { get; set; }
}

public class RefreshTokenCommandHandler(IUnitOfWork unitOfWork, IJwtConfigProvider jwtConfig) : IRequestHandler<RefreshTokenCommand, UserToken>
{
    public async Task<UserToken> Handle(RefreshTokenCommand request, CancellationToken cancellationToken)
    {
        var found = await unitOfWork.GetRepository<User>().Query().AnyAsync(u => u.Id == request.UserId
            && u.Email == request.EmailAddress && u.OrganisationId == request.OrganisationId, cancellationToken);
        return found ? jwtConfig.CreateToken(request.UserId, request.EmailAddress, request.OrganisationId) : null;
    }
}
