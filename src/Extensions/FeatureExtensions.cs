/*
 * Provides two extension methods on the service collection for feature setup. Both have empty
 * bodies, so calling either registers no services.
 */
using Microsoft.Extensions.DependencyInjection;

namespace LANBERO.Web.Extensions
{
    /// <summary>
    /// Feature flags class extensions
    /// </summary>
    public static class FeatureExtensions
    {
        public static void AddOrganisation(this IServiceCollection services)
        {

        }

        public static void AddNestedOrganisation(this IServiceCollection services)
        {

        }
    }
}
