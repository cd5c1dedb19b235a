/*
 * End-to-end tests of the paid signup flow. Payment status comes from the factory's Stripe setup,
 * whose paid flag the test switches. One test signs up for Pro, picks a yearly cycle, reads the
 * summary, starts checkout, and confirms only once payment shows as paid. The others check
 * not-found and bad-request answers for unknown plans, unknown sessions and empty bodies, and that
 * the webhook accepts only a correctly signed body.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using LANBERO.Domain.ValueObjects;
using LANBERO.Shared.DTOs.Stripe;
using LANBERO.Shared.Enums;
using Stripe;
using Subscription = LANBERO.Domain.Entities.Subscription;

namespace Web.Tests;

public class PaymentTests(AppFactory app) : IClassFixture<AppFactory>
{
    /// <summary>
    /// Id of the Pro plan as seeded in DbContextBase.
    /// </summary>
    private const string Pro = "d1000000-0000-0000-0000-000000000002";

    private async Task<HttpClient> SubscriberAsync()
    {
        // Signs up a fresh user on Pro and returns a client authorised with the token from the
        // response.
        var subscribed = await app.Client().PostAsJsonAsync("/api/v1/signup/subscribe", AppFactory.SignupBody(AppFactory.NewEmail(), Guid.Parse(Pro)));
        return app.Client((await subscribed.Content.ReadFromJsonAsync<UserToken>()).Token);
    }

    [Fact]
    public async Task Subscribe_select_a_cycle_read_the_summary_then_pay()
    {
        var client = await SubscriberAsync();
        var selected = await (await client.PostAsync($"/api/v1/signup/subscribe/{Pro}/Yearly", null)).Content.ReadFromJsonAsync<PaymentSessionRequest>();
        var summary = JsonDocument.Parse(await (await client.PostAsync($"/api/v1/signup/subscribe/payment-summary/{selected.SessionId}", null))
            .Content.ReadAsStringAsync()).RootElement;
        // The yearly price seeded for Pro is 250, and Support is its fourth feature, at index 3.
        Assert.Equal(250, summary.GetProperty("amount").GetDecimal());
        Assert.Equal("Support", summary.GetProperty("features")[3].GetString());

        var checkout = await (await client.PostAsJsonAsync("/api/v1/stripe/init", selected)).Content.ReadFromJsonAsync<PaymentSessionResponse>();
        var confirm = new PaymentSessionStatusRequest { SessionId = checkout.SessionId };
        // Before payment, confirm must be refused with 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/v1/stripe/confirm", confirm)).StatusCode);

        // Once the factory reports sessions as paid, confirm succeeds and the subscription becomes
        // Active.
        app.Stripe.Paid = true;
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/v1/stripe/confirm", confirm)).StatusCode);
        Assert.Equal(SubscriptionState.Active, app.Db(db => db.Set<Subscription>().Find(selected.SessionId).State));
    }

    [Fact]
    public async Task Unknown_plans_and_sessions_are_not_found_and_a_payment_needs_a_session()
    {
        // A random plan id matches no plan, so signup answers 404.
        var unknown = await app.Client().PostAsJsonAsync("/api/v1/signup/subscribe", AppFactory.SignupBody(AppFactory.NewEmail(), Guid.NewGuid()));
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);

        var client = await SubscriberAsync();
        Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync($"/api/v1/signup/subscribe/payment-summary/{Guid.NewGuid()}", null)).StatusCode);
        // An empty body carries no SessionId, so init answers 400.
        Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsJsonAsync("/api/v1/stripe/init", new { })).StatusCode);
    }

    [Fact]
    public async Task The_webhook_accepts_only_a_body_signed_with_the_endpoint_secret()
    {
        // api_version is set to the library's own version so that event parsing does not reject
        // the body for a version mismatch.
        var json = JsonSerializer.Serialize(new
        {
            id = "evt_test", @object = "event", api_version = StripeConfiguration.ApiVersion, type = "checkout.session.completed", data = new { @object = new { } }
        });
        // Each pair signs the same body with one secret and gives the expected status; only the
        // first is expected to be accepted.
        foreach (var (secret, status) in new[] { ("<stripe-webhook-secret>", HttpStatusCode.OK), ("whsec_wrong", HttpStatusCode.BadRequest) })
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/api/v1/stripe/webhook") { Content = new StringContent(json, Encoding.UTF8, "application/json") };
            // The header carries a timestamp and an HMAC of the body under the given secret, which
            // webhook verification checks.
            request.Headers.Add("Stripe-Signature", EventUtility.GenerateSignatureHeader(json, secret));
            Assert.Equal(status, (await app.Client().SendAsync(request)).StatusCode);
        }
    }
}
