/*
 * Declares an empty class with no members or behavior.
 */
namespace LANBERO.Application.Web.UseCases.ApplicationSettings.Commands;

public class EmptyClass
{
}
