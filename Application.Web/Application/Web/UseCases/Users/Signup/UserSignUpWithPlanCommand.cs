/*
 * Signs up a user together with a chosen plan. The plan is checked first, so an unknown plan stops
 * before any account is created. UserSignup is then sent through MediatR to create the user and
 * organisation. The new user is reloaded by the returned id, the plan is set on the user's
 * organisation, the change is saved and a token is returned. No activation check comes before the
 * token is issued.
 */
using JWTTokenHelper;
using LANBERO.Application.Common;
using LANBERO.Application.Common.Exceptions;
using LANBERO.Application.Common.Providers;
using LANBERO.Domain.Entities;
using LANBERO.Domain.ValueObjects;
using LANBERO.Domain.Web.Entities.UserAggregate;
using MediatR;

namespace LANBERO.Application.Web.UseCases.Users.Signup;

public class UserSignUpWithPlanCommand : IRequest<UserToken>
{
    public string Email { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string Password { get; set; }
    public string OrganisationName { get; set; }
    public Guid PlanId { get; set; }
}

public class UserSignUpWithPlanCommandHandler(IUnitOfWork unitOfWork, ISender sender, IJwtConfigProvider jwtConfig)
    : IRequestHandler<UserSignUpWithPlanCommand, UserToken>
{
    public async Task<UserToken> Handle(UserSignUpWithPlanCommand request, CancellationToken cancellationToken)
    {
        var plan = await unitOfWork.GetRepository<Plan>().SingleAsync(request.PlanId)
            ?? throw new NotFoundException($"Plan {request.PlanId} was not found.");
        var id = await sender.Send(new UserSignup
        {
            Email = request.Email, FirstName = request.FirstName, LastName = request.LastName,
            Password = request.Password, OrganisationName = request.OrganisationName
        }, cancellationToken);

        var user = await unitOfWork.GetRepository<User>().SingleAsync(id);
        user.Organisation.PlanId = plan.Id;
        await unitOfWork.SaveChangesAsync(cancellationToken);
        return jwtConfig.CreateToken(user.Id, user.Email, user.OrganisationId);
    }
}
