/*
 * Registers the infrastructure services: a scoped SendGrid mail sender and a singleton Stripe
 * client built from the Stripe:SecretKey and Stripe:ApiBase configuration values. EmailSender
 * builds one plain-text message per call from the bound SendGridConfig. The call fails with an
 * exception when SendGrid answers with a non-success status.
 */
using LANBERO.Infrastructure.Emails.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using SendGrid;
using SendGrid.Helpers.Mail;
using Stripe;

namespace LANBERO.Infrastructure;

public static class DependencyInjection
{
    public static IServiceCollection AddInfrastructureServices(this IServiceCollection services)
    {
        services.AddScoped<EmailSender>();
        services.AddSingleton<IStripeClient>(sp =>
        {
            var configuration = sp.GetRequiredService<IConfiguration>();
            return new StripeClient(configuration["Stripe:SecretKey"], apiBase: configuration["Stripe:ApiBase"]);
        });
        return services;
    }
}

public class EmailSender(IOptions<SendGridConfig> options)
{
    /// <summary>
    /// Virtual, so a derived sender can override delivery.
    /// </summary>
    public virtual async Task SendAsync(string to, string subject, string text)
    {
        var config = options.Value;
        var message = MailHelper.CreateSingleEmail(new EmailAddress(config.FromEmail), new EmailAddress(to), subject, text, null);
        // Host is handed to the SendGrid client as its API base, so configuration decides which
        // server receives the mail.
        var response = await new SendGridClient(config.ApiKey, config.Host).SendEmailAsync(message);
        if (!response.IsSuccessStatusCode) throw new InvalidOperationException($"SendGrid answered {response.StatusCode}");
    }
}
