/*
 * Hosts the real app in memory for the tests and swaps out two outside services. Mail goes to a
 * recorder that keeps every message, and the Stripe client sends its HTTP to an in-process
 * handler. Because one AppFactory is shared per test class, helpers make unique emails and read
 * state such as the one-time code from the database through a fresh scope. TokenAsync and
 * AdminTokenAsync chain the calls a user needs, from signup through activation with the stored
 * code to sign-in for a bearer token, which Client attaches.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using LANBERO.Domain.ValueObjects;
using LANBERO.Domain.Web.Entities.UserAggregate;
using LANBERO.Infrastructure;
using LANBERO.Infrastructure.Emails.Models;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using SQL.Persistence;
using Stripe;

namespace Web.Tests;

public class AppFactory : WebApplicationFactory<Program>
{
    public RecordingEmailSender Emails { get; } = new();
    public FakeStripe Stripe { get; } = new();

    protected override void ConfigureWebHost(IWebHostBuilder builder) => builder.ConfigureServices(services =>
    {
        // Registering this instance means the app and the tests see the same Sent collection.
        services.AddSingleton<EmailSender>(Emails);
        // All Stripe HTTP goes through the FakeStripe handler, so no request leaves the process.
        services.AddSingleton<IStripeClient>(new StripeClient("sk_test_tests", httpClient: new SystemNetHttpClient(new HttpClient(Stripe))));
    });

    public T Db<T>(Func<DbContextBase, T> query)
    {
        // The scope and its context are disposed when this method returns, so query should
        // materialise its result before returning.
        using var scope = Services.CreateScope();
        return query(scope.ServiceProvider.GetRequiredService<DbContextBase>());
    }

    public const string Password = "Passw0rd!";

    /// <summary>
    /// The N format gives 32 hex digits with no dashes, so each call yields a fresh address.
    /// </summary>
    public static string NewEmail() => $"u{Guid.NewGuid():N}@test.example";

    /// <summary>
    /// planId defaults to the empty Guid, which is still sent in the body.
    /// </summary>
    public static object SignupBody(string email, Guid planId = default) => new
    {
        user = new { email, firstName = "Ada", lastName = "Lovelace" }, password = new { password = Password }, organisationName = "Org " + email, planId
    };

    /// <summary>
    /// Single throws unless exactly one user has this email.
    /// </summary>
    public string Otp(string email) => Db(db => db.Set<User>().Single(u => u.Email == email).OtpCode);

    public async Task<string> TokenAsync(string email, string password = Password)
    {
        var response = await Client().PostAsJsonAsync("/api/v1/authenticate", new { email, password });
        // A refused sign-in surfaces here as an exception rather than as a missing token.
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<UserToken>()).Token;
    }

    public async Task<string> AdminTokenAsync(string email)
    {
        (await Client().PostAsJsonAsync("/api/v1/signup", SignupBody(email))).EnsureSuccessStatusCode();
        (await Client().PostAsJsonAsync("/api/v1/signup/activate-account", new { email, otpCode = Otp(email), isOtp = true })).EnsureSuccessStatusCode();
        // Signup and activation each throw on a non-success status, so a failure shows up at the
        // step that caused it.
        return await TokenAsync(email);
    }

    public HttpClient Client(string token = null)
    {
        var client = CreateClient();
        // Without a token, the client sends no Authorization header.
        if (token != null) client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }
}

/// <summary>
/// The base class gets an empty SendGridConfig, and SendAsync is overridden to record each message
/// instead.
/// </summary>
public class RecordingEmailSender() : EmailSender(Options.Create(new SendGridConfig()))
{
    /// <summary>
    /// The bag is thread-safe, so mails added by concurrent requests aren't lost, but it keeps no
    /// order.
    /// </summary>
    public ConcurrentBag<(string To, string Subject, string Text)> Sent { get; } = new();

    public override Task SendAsync(string to, string subject, string text)
    {
        Sent.Add((to, subject, text));
        return Task.CompletedTask;
    }
}

// Answers Stripe's Checkout calls inside the tests; Paid is set by a test alone.
public class FakeStripe : HttpMessageHandler
{
    public bool Paid { get; set; }

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // A POST creates a session with a new id, and any other method takes the id from the last
        // URL segment, so a retrieve echoes the id it asked for.
        var id = request.Method == HttpMethod.Post ? "cs_" + Guid.NewGuid().ToString("N") : request.RequestUri.Segments[^1];
        // payment_status follows Paid at the moment of each call.
        var json = $$"""{"id":"{{id}}","object":"checkout.session","payment_status":"{{(Paid ? "paid" : "unpaid")}}","url":"https://pay.test/{{id}}"}""";
        return Task.FromResult(new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(json, Encoding.UTF8, "application/json") });
    }
}
