/*
 * Declares an empty public class with no fields or methods.
 */
namespace LANBERO.Shared.DTOs.Users.Claim;

public class EmptyClass
{
}
