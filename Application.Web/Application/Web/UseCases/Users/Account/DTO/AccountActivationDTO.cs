/*
 * Activation input: an email, the one-time code and an IsOtp flag.
 */
namespace LANBERO.Application.Web.UseCases.Users.Account.DTO;

public class AccountActivationDTO
{
    public string Email { get; set; }
    public string OtpCode { get; set; }
    public bool IsOtp { get; set; }
}
