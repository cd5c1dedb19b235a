/*
 * Loads an import file by id together with its organisation, the organisation's admin links and
 * each linked admin user. It returns the tracked entity itself, or null when no file matches, and
 * does not throw.
 */
using LANBERO.Application.Common;
using LANBERO.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace LANBERO.Application.Web.UseCases.Users.Fetch;

public class GetUserImportFileByIdQuery : IRequest<UserImportFile>
{
    public Guid Id { get; set; }
}

public class GetUserImportFileByIdQueryHandler(IUnitOfWork unitOfWork) : IRequestHandler<GetUserImportFileByIdQuery, UserImportFile>
{
    public Task<UserImportFile> Handle(GetUserImportFileByIdQuery request, CancellationToken cancellationToken) =>
        unitOfWork.GetRepository<UserImportFile>().Query()
            .Include(f => f.Organisation).ThenInclude(o => o.Admins).ThenInclude(a => a.Admin)
            .SingleOrDefaultAsync(f => f.Id == request.Id, cancellationToken);
}
