/*
 * Fetches one organisation by id as a TenantDTO holding only the id and name. The projection runs
 * inside the query, and NotFoundException is thrown when no organisation has that id.
 */
using LANBERO.Application.Common;
using LANBERO.Application.Common.Exceptions;
using LANBERO.Domain.Entities;
using LANBERO.Shared.DTOs.Tenants;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace LANBERO.Application.Web.UseCases.Tenants.Queries;

public class GetTenantQuery : IRequest<TenantDTO>
{
    public Guid TenantId { get; set; }
}

public class GetTenantQueryHandler(IUnitOfWork unitOfWork) : IRequestHandler<GetTenantQuery, TenantDTO>
{
    public async Task<TenantDTO> Handle(GetTenantQuery request, CancellationToken cancellationToken) =>
        await unitOfWork.GetRepository<Organisation>().Query().Where(o => o.Id == request.TenantId)
            .Select(o => new TenantDTO { Id = o.Id, Name = o.Name }).SingleOrDefaultAsync(cancellationToken)
        ?? throw new NotFoundException($"Tenant {request.TenantId} was not found.");
}
