/*
 * Integration tests for tenant and subscription administration against a shared AppFactory host.
 * An organisation admin reads, renames and filters its own tenant, gets the expected error codes,
 * and is refused the subscription list. The super admin lists and fetches subscriptions. Each test
 * makes a fresh admin from a new email, so data from other tests on the fixture does not collide.
 */
using System.Net;
using System.Net.Http.Json;
using LANBERO.Application.Web.UseCases.Subscriptions.DTO;
using LANBERO.Domain.Web.Entities.UserAggregate;
using LANBERO.Shared.DTOs.Stripe;
using LANBERO.Shared.DTOs.Tenants;
using LANBERO.Shared.Models;

namespace Web.Tests;

public class AdministrationTests(AppFactory app) : IClassFixture<AppFactory>
{
    [Fact]
    public async Task An_organisation_admin_gets_renames_and_finds_its_tenant()
    {
        var email = AppFactory.NewEmail();
        var client = app.Client(await app.AdminTokenAsync(email));
        // Reads the admin's organisation id straight from the database so the test can address its
        // tenant.
        var orgId = app.Db(db => db.Set<User>().Single(u => u.Email == email).OrganisationId);
        // Expects the tenant name that the signup produced: Org followed by the email.
        Assert.Equal("Org " + email, (await client.GetFromJsonAsync<TenantDTO>($"/api/v1/tenants/{orgId}")).Name);

        var renamed = new TenantDTO { Id = orgId, Name = "Renamed " + email };
        Assert.Equal(HttpStatusCode.NoContent, (await client.PatchAsJsonAsync($"/api/v1/tenants/{orgId}", renamed)).StatusCode);
        // The new name is unique through the email, so the filter must match exactly one tenant.
        var page = await client.GetFromJsonAsync<PaginatedList<TenantDTO>>($"/api/v1/tenants?page=1&filter=Renamed {email}");
        Assert.Equal(orgId, Assert.Single(page.Items).Id);
    }

    [Fact]
    public async Task Tenant_errors_and_an_organisation_admin_is_refused_subscriptions()
    {
        var client = app.Client(await app.AdminTokenAsync(AppFactory.NewEmail()));
        var other = new TenantDTO { Id = Guid.NewGuid(), Name = "x" };
        // The route id and the body id differ here, and the test expects 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PatchAsJsonAsync($"/api/v1/tenants/{Guid.NewGuid()}", other)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"/api/v1/tenants/{Guid.NewGuid()}")).StatusCode);
        // An organisation admin is expected to get 403 on the subscription list.
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync("/api/v1/subscriptions")).StatusCode);
    }

    [Fact]
    public async Task The_super_admin_lists_and_gets_subscriptions()
    {
        var email = AppFactory.NewEmail();
        var admin = app.Client(await app.AdminTokenAsync(email));
        // Chooses the Basic plan seeded in DbContextBase with a monthly cycle; the answer's
        // SessionId is the new subscription's id.
        var selected = await (await admin.PostAsync("/api/v1/signup/subscribe/d1000000-0000-0000-0000-000000000001/Monthly", null))
            .Content.ReadFromJsonAsync<PaymentSessionRequest>();

        // Signs in with the super admin's email and password.
        var superAdmin = app.Client(await app.TokenAsync("superadmin@example.com", "SuperAdmin#2026"));
        var page = await superAdmin.GetFromJsonAsync<PaginatedList<SubscriptionDTO>>($"/api/v1/subscriptions?filter=Org {email}");
        // The filter matches the organisation name, so only this test's subscription appears.
        Assert.Equal(selected.SessionId, Assert.Single(page.Items).Id);
        Assert.Equal("Basic", (await superAdmin.GetFromJsonAsync<SubscriptionDTO>($"/api/v1/subscriptions/{selected.SessionId}")).PlanName);
        Assert.Equal(HttpStatusCode.NotFound, (await superAdmin.GetAsync($"/api/v1/subscriptions/{Guid.NewGuid()}")).StatusCode);
    }
}
