/*
 * Settings used to seed the super admin account's email and password.
 */
namespace SQL.Persistence.Data.Models;

public class DbConfig
{
    public string SuperAdminEmail { get; set; }
    public string SuperAdminPassword { get; set; }
}
