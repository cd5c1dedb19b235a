/*
 * Login input: the email and plain-text password to check.
 */
namespace LANBERO.Application.Web.UseCases.Users.Authenticate.DTO;

public class UserCredentialDTO
{
    public string Email { get; set; }
    public string Password { get; set; }
}
