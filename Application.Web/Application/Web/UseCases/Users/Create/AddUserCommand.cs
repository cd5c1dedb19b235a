/*
 * Adds a user to an organisation. An email already used by any user is rejected with
 * DuplicateItemException. Otherwise the user is created with the given id, or a new one, and a
 * fresh one-time code. A UserCreated event carrying that code is queued on the user entity, and
 * everything is saved in one call. The user's id is returned.
 */
using LANBERO.Application.Common;
using LANBERO.Application.Web.Common.Events;
using LANBERO.Domain.Exceptions;
using LANBERO.Domain.Web.Entities.UserAggregate;
using MediatR;
using Microsoft.EntityFrameworkCore;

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

public class AddUserCommandHandler(IUnitOfWork unitOfWork) : IRequestHandler<AddUserCommand, Guid>
{
    public async Task<Guid> Handle(AddUserCommand request, CancellationToken cancellationToken)
    {
        var users = unitOfWork.GetRepository<User>();
        if (await users.Query().AnyAsync(u => u.Email == request.Email, cancellationToken))
        {
            throw new DuplicateItemException($"A user with the email {request.Email} already exists.");
        }

        var user = new User
        {
            Id = request.Id == Guid.Empty ? Guid.NewGuid() : request.Id, Email = request.Email, FirstName = request.FirstName,
            LastName = request.LastName, OrganisationId = request.OrgId, OtpCode = User.NewOtpCode()
        };
        // The event copies its values from the user after they are set, so the emailed code is the
        // same one that activation will check.
        user.IntegrationEvents.Add(new UserCreatedIntegrationEvent { Email = user.Email, FirstName = user.FirstName, OtpCode = user.OtpCode });
        users.Add(user);
        await unitOfWork.SaveChangesAsync(cancellationToken);
        return user.Id;
    }
}
