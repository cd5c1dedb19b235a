/*
 * Event payloads that carry signup, user-creation and reset-code details for emails, plus an
 * import file id. The sweep rebuilds them from JSON by matching their simple class name, so that
 * name and the public setters matter.
 */
using LANBERO.Domain.Common;

namespace LANBERO.Application.Web.Common.Events;

public class OrganisationCreatedIntegrationEvent : IntegrationEvent
{
    public string OrganisationName { get; set; }
    public string Email { get; set; }
    public string FirstName { get; set; }
    public string OtpCode { get; set; }
}

public class UserCreatedIntegrationEvent : IntegrationEvent
{
    public string Email { get; set; }
    public string FirstName { get; set; }
    public string OtpCode { get; set; }
}

public class ResetCodeGeneratedIntegrationEvent : IntegrationEvent
{
    public string Email { get; set; }
    public string Code { get; set; }
}

public class UserImportFileIntegrationEvent : IntegrationEvent
{
    public Guid UserImportFileId { get; set; }
}
