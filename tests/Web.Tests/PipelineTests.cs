/*
 * Hosts the app through the shared AppFactory fixture. One request for the Swagger document checks
 * the nosniff, SAMEORIGIN and upgrade-insecure-requests headers and that the activation and
 * authentication routes are listed.
 */
using System.Net;

namespace Web.Tests;

public class PipelineTests(AppFactory app) : IClassFixture<AppFactory>
{
    [Fact]
    public async Task Responses_carry_security_headers_swagger_lists_paths_and_tenants_need_a_token()
    {
        var client = app.Client();
        var swagger = await client.GetAsync("/swagger/v1/swagger.json");
        Assert.Equal("nosniff", swagger.Headers.GetValues("X-Content-Type-Options").Single());
        Assert.Equal("SAMEORIGIN", swagger.Headers.GetValues("X-Frame-Options").Single());
        Assert.Contains("upgrade-insecure-requests", swagger.Headers.GetValues("Content-Security-Policy").Single());
        var json = await swagger.Content.ReadAsStringAsync();
        Assert.Contains("/api/v{version}/signup/activate-account", json);
        Assert.Contains("/api/v{version}/authenticate", json);

        // The same client carries no bearer header, so the tenant list must answer 401.
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("/api/v1/tenants")).StatusCode);
    }
}
