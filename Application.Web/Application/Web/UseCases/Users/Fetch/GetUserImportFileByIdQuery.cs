using MediatR;
using LANBERO.Domain.Entities;

namespace LANBERO.Application.Web.UseCases.Users.Fetch;

public class GetUserImportFileByIdQuery : IRequest<UserImportFile>
{
    public Guid Id { get; set; }
}
