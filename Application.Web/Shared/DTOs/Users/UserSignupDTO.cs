/*
 * Signup payload: the new user's details and password, the organisation name and the chosen plan
 * id.
 */
namespace LANBERO.Shared.DTOs.Users;

public class UserSignupDTO
{
    public UserDTO User { get; set; }
    public PasswordDTO Password { get; set; }
    public string OrganisationName { get; set; }
    public Guid PlanId { get; set; }
}

public class UserDTO
{
    public string Email { get; set; }
    public string FirstName { get; set; }
    public string LastName { get; set; }
}

public class PasswordDTO
{
    public string Password { get; set; }
}
