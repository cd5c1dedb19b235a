/*
 * Settings for SendGrid: the API key, the API host and the sender address.
 */
namespace LANBERO.Infrastructure.Emails.Models;

public class SendGridConfig
{
    public string ApiKey { get; set; }
    public string Host { get; set; }
    public string FromEmail { get; set; }
}
