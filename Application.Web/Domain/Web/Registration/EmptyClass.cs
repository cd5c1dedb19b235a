/*
 * Declares an empty public class with no fields or methods.
 */
namespace LANBERO.Domain.Web.Registration;

public class EmptyClass
{
}
