/*
 * Activates an account with a one-time code. When a UserId is given, the user is looked up by id
 * within the organisation. When it is Guid.Empty, the lookup is by the DTO's email. The code must
 * be non-empty and equal to the stored one. On success the stored code is cleared so it cannot be
 * reused, the status becomes Activated and that status is returned.
 */
using LANBERO.Application.Common;
using LANBERO.Application.Web.UseCases.Users.Account.DTO;
using LANBERO.Domain.Exceptions;
using LANBERO.Domain.Web.Entities.UserAggregate;
using LANBERO.Shared.Enums;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace LANBERO.Application.Web.UseCases.Users.Account;

public class ActivationCommand : IRequest<AccoutActivationStatus>
{
    public AccountActivationDTO ActivationDTO { get; set; }
    public Guid OrgId { get; set; }
    public Guid UserId { get; set; }
}

public class ActivationCommandHandler(IUnitOfWork unitOfWork) : IRequestHandler<ActivationCommand, AccoutActivationStatus>
{
    public async Task<AccoutActivationStatus> Handle(ActivationCommand request, CancellationToken cancellationToken)
    {
        var users = unitOfWork.GetRepository<User>().Query();
        var user = request.UserId != Guid.Empty
            ? await users.SingleOrDefaultAsync(u => u.Id == request.UserId && u.OrganisationId == request.OrgId, cancellationToken)
            : await users.SingleOrDefaultAsync(u => u.Email == request.ActivationDTO.Email, cancellationToken);
        var code = request.ActivationDTO.OtpCode;
        // An unknown user, an empty code and a wrong code all give the same error, so the message
        // does not reveal which check failed.
        if (user is null || string.IsNullOrEmpty(code) || user.OtpCode != code)
        {
            throw new DomainException("The code is not valid.");
        }

        user.OtpCode = null;
        user.Status = AccoutActivationStatus.Activated;
        await unitOfWork.SaveChangesAsync(cancellationToken);
        return user.Status;
    }
}
