// Stand-in for the outside servers the app calls, for running on this machine: SendGrid's mail API
// (each mail is printed, not sent) and Stripe's Checkout sessions API (sessions are kept in memory
// and are never paid). Not SendGrid or Stripe.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
var sessions = new ConcurrentDictionary<string, JsonObject>();

app.MapPost("/v3/mail/send", async (HttpRequest request) =>
{
    var mail = (await JsonNode.ParseAsync(request.Body))!;
    foreach (var personalization in mail["personalizations"]!.AsArray())
    {
        var to = string.Join(", ", personalization!["to"]!.AsArray().Select(t => t!["email"]));
        Console.WriteLine($"Mail to {to}: {personalization["subject"] ?? mail["subject"]}\n{mail["content"]?[0]?["value"]}");
    }

    return Results.Accepted();
});

app.MapPost("/v1/checkout/sessions", async (HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var id = $"cs_test_{Guid.NewGuid():N}";
    var session = new JsonObject
    {
        ["id"] = id, ["object"] = "checkout.session", ["mode"] = form["mode"].ToString(), ["status"] = "open",
        ["payment_status"] = "unpaid", ["client_reference_id"] = form["client_reference_id"].ToString(),
        ["amount_total"] = long.TryParse(form["line_items[0][price_data][unit_amount]"], out var amount) ? amount : 0,
        ["url"] = $"{request.Scheme}://{request.Host}/pay/{id}"
    };
    sessions[id] = session;
    return Results.Json(session);
});

app.MapGet("/v1/checkout/sessions/{id}", (string id) => sessions.TryGetValue(id, out var session)
    ? Results.Json(session)
    : Results.Json(new { error = new { type = "invalid_request_error", message = $"No such checkout.session: '{id}'" } }, statusCode: 404));

app.Run();
