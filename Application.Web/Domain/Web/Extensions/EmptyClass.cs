/*
 * Declares an empty public class with no fields or methods.
 */
namespace LANBERO.Domain.Web.Extensions;

public class EmptyClass
{
}
