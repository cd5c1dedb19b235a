/*
 * Renames an organisation. It loads the organisation by the tenant id through FindAsync and throws
 * NotFoundException if none exists. Only the name is copied from the DTO before the tracked change
 * is saved.
 */
using LANBERO.Application.Common;
using LANBERO.Application.Common.Exceptions;
using LANBERO.Domain.Entities;
using LANBERO.Shared.DTOs.Tenants;
using MediatR;

namespace LANBERO.Application.Web.UseCases.Tenants.Commands;

public class UpdateTenantCommand : IRequest
{
    public TenantDTO Tenant { get; set; }
}

public class UpdateTenantCommandHandler(IUnitOfWork unitOfWork) : IRequestHandler<UpdateTenantCommand>
{
    public async Task Handle(UpdateTenantCommand request, CancellationToken cancellationToken)
    {
        var organisation = await unitOfWork.GetRepository<Organisation>().SingleAsync(request.Tenant.Id)
            ?? throw new NotFoundException($"Tenant {request.Tenant.Id} was not found.");
        organisation.Name = request.Tenant.Name;
        await unitOfWork.SaveChangesAsync(cancellationToken);
    }
}
