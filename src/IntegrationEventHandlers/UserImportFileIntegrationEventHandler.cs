/*
 * Processes a queued spreadsheet-import event by creating one user per spreadsheet row, then marks
 * the event's outbox record complete. It loads the outbox record and the import file first. It
 * then opens the file, matches each row's cells by header name and sends one add-user command per
 * row through MediatR. A row whose command throws is dropped and its tracked changes are cleared,
 * so the loop carries on. The outbox record is saved as completed only after every row has been
 * tried.
 */
using MediatR;
using LANBERO.Application.Common;
using LANBERO.Application.Web.Common.Events;
using LANBERO.Application.Web.UseCases.Users.Create;
using LANBERO.Application.Web.UseCases.Users.Fetch;
using LANBERO.Domain.Common;
using LANBERO.Infrastructure.Files;
using System;
using System.Linq;
using System.Threading.Tasks;
using LANBERO.Domain.Entities;
using LANBERO.Domain.Exceptions;
using LANBERO.Domain.Web.Entities.UserAggregate;
using LANBERO.Infrastructure.Files.Models;
using Microsoft.EntityFrameworkCore;

namespace LANBERO.Web.IntegrationEventHandlers
{
    public class UserImportFileIntegrationEventHandler : IIntegrationEventHandler<UserImportFileIntegrationEvent>
    {
        private readonly IUnitOfWork unitOfWork;
        private readonly ISender sender;

        public UserImportFileIntegrationEventHandler(IUnitOfWork unitOfWork, ISender sender)
        {
            this.unitOfWork = unitOfWork;
            this.sender = sender;
        }

        /// <summary>
        /// The cell header is trimmed but the expected name is not, and the match ignores case. A
        /// null, empty or whitespace header never matches, so " email " matches "Email" while a
        /// blank header column is ignored.
        /// </summary>
        private bool HeaderMatch(string header, string value)
        {
            if (string.IsNullOrWhiteSpace(header)) return false;
            return header.Trim().ToLower().Equals(value.ToLower());
        }

        public async Task HandleAsync(UserImportFileIntegrationEvent @event)
        {
            var outBox = await this.unitOfWork.GetRepository<IntegrationOutBox>().SingleAsync(@event.Id);
            // With no outbox record for this event id there is nothing to mark, so the handler
            // exits without touching the file.
            if (outBox is null) return;

                        var fileImport = await sender.Send(new GetUserImportFileByIdQuery { Id = @event.UserImportFileId });
                        if (fileImport is null)
                        {
                            // A missing import file still completes the outbox record, so the
                            // event is not handled again.
                            outBox.Completed = true;
                            unitOfWork.GetRepository<IntegrationOutBox>().Update(outBox);
                            await this.unitOfWork.SaveChangesAsync();
                            return;
                        }
                        var files = ExcelFileHandler.OpenFile(fileImport.FileLocation);

                        foreach (var user in files)
                        {
                            // Each row is a set of cells that carry their column header. A missing
                            // column gives null here and an empty string in the command below.
                            var userIdString = user.FirstOrDefault(x => HeaderMatch(x.Header, "UserId"));
                            var firstName = user.FirstOrDefault(x => HeaderMatch(x.Header, "FirstName"));
                            var lastName = user.FirstOrDefault(x => HeaderMatch(x.Header, "LastName"));
                            var email = user.FirstOrDefault(x => HeaderMatch(x.Header, "Email"));
                            var strId = user.FirstOrDefault(x => HeaderMatch(x.Header, "AssignmentCode"));
                            var strIsEngineer = user.FirstOrDefault(x => HeaderMatch(x.Header, "IsEngineer"));
                            var strActive = user.FirstOrDefault(x => HeaderMatch(x.Header, "Active"));
                            var strActivateAccount = user.FirstOrDefault(x => HeaderMatch(x.Header, "AccountActivated"));
                            var strConfirmOtp = user.FirstOrDefault(x => HeaderMatch(x.Header, "OtpConfirmed"));

                            // A missing or unparsable UserId leaves id as Guid.Empty, which is
                            // passed on unchanged.
                            Guid.TryParse(Convert.ToString(userIdString?.Value) ?? string.Empty, out var id);

                            var addUserCommand = new AddUserCommand
                            {
                                AdminUserId = fileImport.Organisation.Admins.First().Admin.Id,
                                Email = Convert.ToString(email?.Value) ?? string.Empty,
                                FirstName = Convert.ToString(firstName?.Value) ?? string.Empty,
                                LastName = Convert.ToString(lastName?.Value) ?? string.Empty,
                                OrgId = fileImport.Organisation.Id,
                                Id = id
                            };

                            try
                            { await sender.Send(addUserCommand); }
                            catch (DuplicateItemException)
                            {
                                // Clears what the failed command left tracked, so it is not saved
                                // along with later rows or the outbox update.
                                unitOfWork.ClearTrackedChanges();
                                continue;
                            }
                            catch (Exception)
                            {
                                unitOfWork.ClearTrackedChanges();
                                continue;
                            }
                        }

                        // This is reached whether or not rows failed, so a partly imported file
                        // still completes its event.
                        outBox.Completed = true;
                        unitOfWork.GetRepository<IntegrationOutBox>().Update(outBox);
                        await this.unitOfWork.SaveChangesAsync();
        }
    }
}
