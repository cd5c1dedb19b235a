/*
 * Declares an empty placeholder class with no members in the filters namespace.
 */
namespace LANBERO.Web.Filters
{
    public class EmptyClass
    {
    }
}
