/*
 * Organisation id and name as exchanged by the tenant endpoints.
 */
namespace LANBERO.Shared.DTOs.Tenants;

public class TenantDTO
{
    public Guid Id { get; set; }
    public string Name { get; set; }
}
