/*
 * Lists organisations whose name contains the filter text, ordered by name so paging is stable.
 * Each one is projected in the query to a TenantDTO holding only the id and name, then paged by
 * PaginatedList with the requested page number and size.
 */
using LANBERO.Application.Common;
using LANBERO.Domain.Entities;
using LANBERO.Shared.DTOs.Tenants;
using LANBERO.Shared.Models;
using MediatR;

namespace LANBERO.Application.Web.UseCases.Tenants.Queries;

public class GetManyTenantsQuery : IRequest<PaginatedList<TenantDTO>>
{
    public string Filter { get; set; }
    public int PageNumber { get; set; }
    public int PageSize { get; set; }
}

public class GetManyTenantsQueryHandler(IUnitOfWork unitOfWork) : IRequestHandler<GetManyTenantsQuery, PaginatedList<TenantDTO>>
{
    public Task<PaginatedList<TenantDTO>> Handle(GetManyTenantsQuery request, CancellationToken cancellationToken) =>
        PaginatedList<TenantDTO>.CreateAsync(unitOfWork.GetRepository<Organisation>().Query()
            .Where(o => o.Name.Contains(request.Filter)).OrderBy(o => o.Name)
            .Select(o => new TenantDTO { Id = o.Id, Name = o.Name }), request.PageNumber, request.PageSize);
}
