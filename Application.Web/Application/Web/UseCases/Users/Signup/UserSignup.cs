/*
 * Registers a new organisation with its first admin user. A missing email or password fails
 * validation, with both reported together. An email that is already registered raises
 * DomainException. Otherwise it builds the organisation and user with the admin role, a hashed
 * password and a one-time code. The user is linked as the organisation's admin, and an
 * OrganisationCreated event carrying the code is queued. Everything is written in one
 * SaveChangesAsync, and the user's id is returned.
 */
using LANBERO.Application.Common;
using LANBERO.Application.Common.Exceptions;
using LANBERO.Application.Web.Common.Events;
using LANBERO.Domain.Entities;
using LANBERO.Domain.Exceptions;
using LANBERO.Domain.Web.Entities.UserAggregate;
using MediatR;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;

namespace LANBERO.Application.Web.UseCases.Users.Signup;

public class UserSignup : IRequest<Guid>
{
    public string Email { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Password { get; set; }
    public string OrganisationName { get; set; }
}

public class UserSignupHandler(IUnitOfWork unitOfWork) : IRequestHandler<UserSignup, Guid>
{
    public async Task<Guid> Handle(UserSignup request, CancellationToken cancellationToken)
    {
        var errors = new Dictionary<string, string[]>();
        // Whitespace-only values count as missing. For example, email "" and password " " fill
        // both keys before the single throw.
        if (string.IsNullOrWhiteSpace(request.Email)) errors["Email"] = new[] { "An email is required." };
        if (string.IsNullOrWhiteSpace(request.Password)) errors["Password"] = new[] { "A password is required." };
        if (errors.Count > 0) throw new ValidationException(errors);

        var users = unitOfWork.GetRepository<User>();
        if (await users.Query().AnyAsync(u => u.Email == request.Email, cancellationToken))
        {
            throw new DomainException("This email is already registered.");
        }

        var organisation = new Organisation { Name = request.OrganisationName };
        var user = new User
        {
            Email = request.Email, FirstName = request.FirstName, LastName = request.LastName,
            Organisation = organisation, OtpCode = User.NewOtpCode(),
            Roles = { await unitOfWork.GetRepository<Role>().SingleAsync(Role.AdminId) }
        };
        // Hashing comes after the user object exists, because PasswordHasher takes the user as an
        // argument.
        user.PasswordHash = new PasswordHasher<User>().HashPassword(user, request.Password);
        organisation.Admins.Add(new OrganisationAdmin { Admin = user });
        organisation.IntegrationEvents.Add(new OrganisationCreatedIntegrationEvent
        {
            OrganisationName = organisation.Name, Email = user.Email, FirstName = user.FirstName, OtpCode = user.OtpCode
        });
        // Only the user is added explicitly. EF also tracks the new organisation, the admin link
        // and the role reached through the user's navigations.
        users.Add(user);
        await unitOfWork.SaveChangesAsync(cancellationToken);
        return user.Id;
    }
}
