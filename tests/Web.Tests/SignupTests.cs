/*
 * Drives signup, activation and sign-in over HTTP against the app hosted by AppFactory, with one
 * fixture shared across the class. Each test makes its own address with NewEmail, so the users it
 * creates in the shared database don't collide with other tests. Activation codes are read in two
 * ways, from the mail captured by the recording sender and from the stored user through Otp, and
 * the first test checks that they agree. Tokens come from authenticate, the get-token route or
 * signup init, and Client(token) sends them as bearer headers.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using LANBERO.Domain.ValueObjects;

namespace Web.Tests;

public class SignupTests(AppFactory app) : IClassFixture<AppFactory>
{
    [Fact]
    public async Task Sign_up_mails_the_code_that_activates_then_sign_in_and_refresh()
    {
        var email = AppFactory.NewEmail();
        var client = app.Client();
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsJsonAsync("/api/v1/signup", AppFactory.SignupBody(email))).StatusCode);

        // Single fails if signup sent no mail or more than one mail to this address; the unique
        // email keeps other tests' mails out of the match.
        var mail = app.Emails.Sent.Single(m => m.To == email);
        var code = app.Otp(email);
        Assert.Contains(code, mail.Text);
        var activated = await client.PostAsJsonAsync("/api/v1/signup/activate-account", new { email, otpCode = code, isOtp = true });
        // Success is read from the body, which must be exactly "1".
        Assert.Equal("1", await activated.Content.ReadAsStringAsync());

        // TokenAsync calls EnsureSuccessStatusCode on sign-in, so this line also proves that the
        // account is now active.
        var refreshed = await app.Client(await app.TokenAsync(email)).PostAsync("/api/v1/authenticate/refresh-token", null);
        Assert.Equal(HttpStatusCode.OK, refreshed.StatusCode);
        Assert.NotEmpty((await refreshed.Content.ReadFromJsonAsync<UserToken>()).Token);
    }

    [Fact]
    public async Task A_registration_token_confirms_the_code_before_activation()
    {
        var email = AppFactory.NewEmail();
        await app.Client().PostAsJsonAsync("/api/v1/signup", AppFactory.SignupBody(email));
        // get-token is called before activation and still hands back a token, whereas authenticate
        // answers 401 for a pending account in the last test.
        var token = await (await app.Client().PostAsJsonAsync("/api/v1/signup/subscribe/get-token", new { email, password = AppFactory.Password }))
            .Content.ReadFromJsonAsync<UserToken>();

        // The stored code goes in the route, the registration token authorizes the call, and the
        // empty object is the JSON body.
        var confirmed = await app.Client(token.Token).PostAsJsonAsync($"/api/v1/signup/confirm/{app.Otp(email)}", new { });
        Assert.Equal("1", await confirmed.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task A_signup_session_token_matches_no_user_so_it_does_not_refresh()
    {
        // init takes no body and returns a token that refresh then rejects with 400 rather than
        // 401.
        var session = await (await app.Client().PostAsync("/api/v1/signup/init", null)).Content.ReadFromJsonAsync<UserToken>();
        Assert.Equal(HttpStatusCode.BadRequest, (await app.Client(session.Token).PostAsync("/api/v1/authenticate/refresh-token", null)).StatusCode);
    }

    [Fact]
    public async Task Sign_up_refuses_empty_fields_and_a_taken_email()
    {
        var empty = await app.Client().PostAsJsonAsync("/api/v1/signup", new { user = new { email = "" }, password = new { password = "" } });
        Assert.Equal(HttpStatusCode.BadRequest, empty.StatusCode);
        // Validation failures come back with an errors object keyed by field name, and both Email
        // and Password must appear in it.
        var errors = JsonDocument.Parse(await empty.Content.ReadAsStringAsync()).RootElement.GetProperty("errors");
        Assert.True(errors.TryGetProperty("Email", out _) && errors.TryGetProperty("Password", out _));

        var email = AppFactory.NewEmail();
        await app.Client().PostAsJsonAsync("/api/v1/signup", AppFactory.SignupBody(email));
        // Only the second signup with the same address is refused.
        Assert.Equal(HttpStatusCode.BadRequest, (await app.Client().PostAsJsonAsync("/api/v1/signup", AppFactory.SignupBody(email))).StatusCode);
    }

    [Fact]
    public async Task Sign_in_and_activation_errors()
    {
        var email = AppFactory.NewEmail();
        var client = app.Client();
        await client.PostAsJsonAsync("/api/v1/signup", AppFactory.SignupBody(email));

        // An unknown email gets 204 from both sign-in and get-token, not 401.
        Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsJsonAsync("/api/v1/authenticate", new { email = AppFactory.NewEmail(), password = "x" })).StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsJsonAsync("/api/v1/signup/subscribe/get-token", new { email = AppFactory.NewEmail(), password = "x" })).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.PostAsJsonAsync("/api/v1/authenticate", new { email, password = "wrong" })).StatusCode);

        var pending = await client.PostAsJsonAsync("/api/v1/authenticate", new { email, password = AppFactory.Password });
        Assert.Equal(HttpStatusCode.Unauthorized, pending.StatusCode);
        // The right password on an account that isn't activated still gets 401, and the body
        // carries accountActivationStatus 0.
        Assert.Equal(0, JsonDocument.Parse(await pending.Content.ReadAsStringAsync()).RootElement.GetProperty("accountActivationStatus").GetInt32());

        // A code that differs from the stored one is refused with 400.
        var wrongCode = await client.PostAsJsonAsync("/api/v1/signup/activate-account", new { email, otpCode = "000000x", isOtp = true });
        Assert.Equal(HttpStatusCode.BadRequest, wrongCode.StatusCode);
    }
}
