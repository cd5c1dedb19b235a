using MediatR;
using LANBERO.Shared.DTOs.Tenants;
using LANBERO.Shared.Models;

namespace LANBERO.Application.Web.UseCases.Tenants.Queries;

public class GetManyTenantsQuery : IRequest<PaginatedList<TenantDTO>>
{
    public string Filter { get; set; }
    public int PageNumber { get; set; }
    public int PageSize { get; set; }
}
