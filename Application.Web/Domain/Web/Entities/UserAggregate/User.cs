/*
 * User entity belonging to one organisation, with its roles, activation status, password hash and
 * a one-time code.
 */
using System.Security.Cryptography;
using LANBERO.Domain.Common;
using LANBERO.Domain.Entities;
using LANBERO.Shared.Enums;

namespace LANBERO.Domain.Web.Entities.UserAggregate;

public class User : BaseEntity
{
    public string Email { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
    public string PasswordHash { get; set; } = "";
    public string OtpCode { get; set; }
    public AccoutActivationStatus Status { get; set; }
    public Guid OrganisationId { get; set; }
    public Organisation Organisation { get; set; }
    public List<Role> Roles { get; set; } = new();

    /// <summary>
    /// The upper bound of GetInt32 is exclusive, so codes run from 100000 to 999999 and always have
    /// six digits.
    /// </summary>
    public static string NewOtpCode() => RandomNumberGenerator.GetInt32(100000, 1000000).ToString();
}
