using MediatR;
using LANBERO.Shared.DTOs.Tenants;

namespace LANBERO.Application.Web.UseCases.Tenants.Queries;

public class GetTenantQuery : IRequest<TenantDTO>
{
    public Guid TenantId { get; set; }
}
