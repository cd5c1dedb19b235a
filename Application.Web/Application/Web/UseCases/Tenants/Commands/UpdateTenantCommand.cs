using MediatR;
using LANBERO.Shared.DTOs.Tenants;

namespace LANBERO.Application.Web.UseCases.Tenants.Commands;

public class UpdateTenantCommand : IRequest
{
    public TenantDTO Tenant { get; set; }
}
