/*
 * Loads a user's permission names from the comma-separated Permissions strings of all of that
 * user's roles.
 */
using LANBERO.Application.Common;
using LANBERO.Domain.Web.Entities.UserAggregate;
using Microsoft.EntityFrameworkCore;

namespace LANBERO.PresentationShared.Providers;

public class RolesProvider(IUnitOfWork unitOfWork)
{
    public async Task<List<string>> GetPermissionsAsync(Guid userId)
    {
        var permissions = await unitOfWork.GetRepository<User>().Query()
            .Where(u => u.Id == userId).SelectMany(u => u.Roles).Select(r => r.Permissions).ToListAsync();
        // Splitting happens in memory after the query, and Distinct keeps a permission shared by
        // several roles only once.
        return permissions.SelectMany(p => p.Split(',')).Distinct().ToList();
    }
}
