/*
 * Declares an empty public class with no fields or methods.
 */
namespace LANBERO.Shared.DTOs;

public class EmptyClass
{
}
