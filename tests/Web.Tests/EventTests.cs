/*
 * Tests for the outbox. Saving an import file with its event must create users from the
 * spreadsheet, email the new user and mark the outbox row completed. A pending row inserted by
 * hand must be delivered exactly once, even when the pending-event job runs twice.
 */
using System.Text.Json;
using LANBERO.Application.Common;
using LANBERO.Application.Common.EventBus;
using LANBERO.Application.Web.Common.Events;
using LANBERO.Domain.Common;
using LANBERO.Domain.Entities;
using LANBERO.Domain.Web.Entities.UserAggregate;
using Microsoft.Extensions.DependencyInjection;
using MiniExcelLibs;

namespace Web.Tests;

public class EventTests(AppFactory app) : IClassFixture<AppFactory>
{
    [Fact]
    public async Task An_imported_spreadsheet_makes_a_user_per_new_row_and_completes_its_outbox_row()
    {
        var admin = AppFactory.NewEmail();
        await app.AdminTokenAsync(admin);
        var orgId = app.Db(db => db.Set<User>().Single(u => u.Email == admin).OrganisationId);
        var newcomer = AppFactory.NewEmail();
        var path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}.xlsx");
        // Two rows: a new email, and the admin's own email, which the import must skip rather than
        // duplicate.
        MiniExcel.SaveAs(path, new[] { new { Email = newcomer, FirstName = "Grace", LastName = "Hopper" }, new { Email = admin, FirstName = "Dup", LastName = "Row" } });

        var file = new UserImportFile { FileLocation = path, OrganisationId = orgId };
        var imported = new UserImportFileIntegrationEvent { UserImportFileId = file.Id };
        // The event is raised on the entity, so the save interceptor turns it into an outbox row
        // carrying the event's id.
        file.IntegrationEvents.Add(imported);
        using (var scope = app.Services.CreateScope())
        {
            var unitOfWork = scope.ServiceProvider.GetRequiredService<IUnitOfWork>();
            unitOfWork.GetRepository<UserImportFile>().Add(file);
            // The assertions follow directly, so they rely on the import finishing before
            // SaveChangesAsync returns.
            await unitOfWork.SaveChangesAsync();
        }

        Assert.Equal(orgId, app.Db(db => db.Set<User>().Single(u => u.Email == newcomer).OrganisationId));
        // Exactly one user with the admin's email shows that the duplicate row was skipped.
        Assert.Equal(1, app.Db(db => db.Set<User>().Count(u => u.Email == admin)));
        Assert.Contains(app.Emails.Sent, m => m.To == newcomer);
        // The outbox row shares the event's id, so Find with imported.Id locates it.
        Assert.True(app.Db(db => db.Set<IntegrationOutBox>().Find(imported.Id).Completed));
    }

    [Fact]
    public async Task The_hangfire_job_hands_a_pending_row_to_its_handler_once()
    {
        var email = AppFactory.NewEmail();
        var reset = new ResetCodeGeneratedIntegrationEvent { Email = email, Code = "424242" };
        app.Db(db =>
        {
            // The row is written directly, with no entity raising the event, so only the mediator
            // job can deliver it; CreatedAt is set two minutes back.
            db.Add(new IntegrationOutBox { Id = reset.Id, Type = reset.GetType().Name, Data = JsonSerializer.Serialize(reset), CreatedAt = DateTime.UtcNow.AddMinutes(-2) });
            return db.SaveChanges();
        });

        // Two runs check that a row already completed is not handed to its handler again.
        for (var run = 0; run < 2; run++)
        {
            using var scope = app.Services.CreateScope();
            await scope.ServiceProvider.GetRequiredService<IntegratedEventMediator>().PublishPendingEventsAsync();
        }

        // Single fails if the reset mail went out twice.
        Assert.Contains("424242", app.Emails.Sent.Single(m => m.To == email).Text);
        Assert.True(app.Db(db => db.Set<IntegrationOutBox>().Find(reset.Id).Completed));
    }
}
