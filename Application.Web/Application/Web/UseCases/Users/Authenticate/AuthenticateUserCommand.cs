/*
 * Logs a user in by email and password and returns a JWT for the user id, email and organisation.
 * An unknown email returns null. A wrong password throws UnauthorizedAccessException through
 * FindUserAsync. An account that is not activated throws AccountAccessException, which carries its
 * current status. FindUserAsync is public and static so that the registration-token query can
 * reuse the same credential check.
 */
using JWTTokenHelper;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Providers;
using LANBERO.Application.Web.UseCases.Users.Authenticate.DTO;
using LANBERO.Domain.Exceptions;
using LANBERO.Domain.ValueObjects;
using LANBERO.Domain.Web.Entities.UserAggregate;
using LANBERO.Shared.Enums;
using MediatR;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace LANBERO.Application.Web.UseCases.Users.Authenticate;

public class AuthenticateUserCommand : IRequest<UserToken>
{
    public UserCredentialDTO UserCredential { get; set; }
}

public class AuthenticateUserCommandHandler(IUnitOfWork unitOfWork, IJwtConfigProvider jwtConfig)
    : IRequestHandler<AuthenticateUserCommand, UserToken>
{
    public async Task<UserToken> Handle(AuthenticateUserCommand request, CancellationToken cancellationToken)
    {
        var user = await FindUserAsync(unitOfWork, request.UserCredential);
        if (user is null) return null;
        if (user.Status != AccoutActivationStatus.Activated)
        {
            throw new AccountAccessException("The account is not activated.", user.Status);
        }

        return jwtConfig.CreateToken(user.Id, user.Email, user.OrganisationId);
    }

    public static async Task<User> FindUserAsync(IUnitOfWork unitOfWork, UserCredentialDTO credential)
    {
        var user = await unitOfWork.GetRepository<User>().Query().SingleOrDefaultAsync(u => u.Email == credential.Email);
        // A null password is checked as an empty string. Only Failed rejects the login, so
        // SuccessRehashNeeded still counts as a match.
        if (user != null && new PasswordHasher<User>().VerifyHashedPassword(user, user.PasswordHash, credential.Password ?? "")
            == PasswordVerificationResult.Failed)
        {
            throw new UnauthorizedAccessException();
        }

        return user;
    }
}
