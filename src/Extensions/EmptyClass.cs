/*
 * Declares an empty placeholder class with no members in the extensions namespace.
 */
namespace LANBERO.Web.Extensions
{
    public class EmptyClass
    {
    }
}
