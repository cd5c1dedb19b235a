using MediatR;
using LANBERO.Application.Web.UseCases.Users.Account.DTO;
using LANBERO.Shared.Enums;

namespace LANBERO.Application.Web.UseCases.Users.Account;

public class ActivationCommand : IRequest<AccoutActivationStatus>
{
    public AccountActivationDTO ActivationDTO { get; set; }
    public Guid OrgId { get; set; }
    public Guid UserId { get; set; }
}
