/*
 * Finds controllers the way the default feature provider does, but rejects any type whose full
 * name exactly matches one of the strings given to the constructor.
 */
using System.Reflection;
using Microsoft.AspNetCore.Mvc.Controllers;

namespace LANBERO.Web.Providers.Features;

/// <summary>
///  Overrides the controller resolution within the .NET pipeline
/// </summary>
public class ServiceControllerProvider : ControllerFeatureProvider
{
    public const string CLIENT_CONTROLLER = "Web.Controllers.Clients";
    public const string USER_CONTROLLER = "Web.Controllers.Users";
    public const string ORGANISATION_CONTROLLER = "Web.Controllers.Organisations";

    private readonly string[] controllerNameSpaces;
    public ServiceControllerProvider(params string[] fullNames)
    {
        controllerNameSpaces = fullNames;
    }

    protected override bool IsController(TypeInfo typeInfo)
    {
        // Only types the base provider already accepts can be excluded. A type whose full name is
        // not in the list keeps the base result.
        var isController = base.IsController(typeInfo);

        // Dont add
        if(isController && controllerNameSpaces.Contains(typeInfo.FullName))
        {
            return !isController;
        }

        return isController;
    }
}
