/*
 * EF Core context whose model registers the outbox, subscription and import-file tables and seeds
 * fixed data. The seed holds two plans, the Admin and SuperAdmin roles, the site organisation, and
 * a super admin user joined to SuperAdmin. The seeded user's email and password come from
 * DbConfig, so those settings must be bound before the model is built.
 */
using LANBERO.Domain.Common;
using LANBERO.Domain.Entities;
using LANBERO.Domain.Web.Entities.UserAggregate;
using LANBERO.Shared.Enums;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using SQL.Persistence.Data.Models;

namespace SQL.Persistence;

public class DbContextBase(DbContextOptions<DbContextBase> options, IOptions<DbConfig> config) : DbContext(options)
{
    public static readonly Guid SiteOrganisationId = new("c1000000-0000-0000-0000-000000000001");
    public static readonly Guid SuperAdminId = new("b1000000-0000-0000-0000-000000000001");

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<IntegrationOutBox>();
        modelBuilder.Entity<Subscription>();
        modelBuilder.Entity<UserImportFile>();
        modelBuilder.Entity<Plan>().HasData(
            new Plan { Id = new("d1000000-0000-0000-0000-000000000001"), Name = "Basic", MonthlyPrice = 10, YearlyPrice = 100, Features = "Users;Tenants" },
            new Plan { Id = new("d1000000-0000-0000-0000-000000000002"), Name = "Pro", MonthlyPrice = 25, YearlyPrice = 250, Features = "Users;Tenants;User import;Support" });

        // Admin gets the three management permissions joined by commas, the format RolesProvider
        // splits; SuperAdmin gets those plus SiteManagement and SuperUser.
        var admin = string.Join(',', PermissionType.SubscriptionManagement.Name, PermissionType.UserManagement.Name, PermissionType.RBAC.Name);
        modelBuilder.Entity<Role>().HasData(
            new Role { Id = Role.AdminId, Name = "Admin", Permissions = admin },
            new Role { Id = Role.SuperAdminId, Name = "SuperAdmin", Permissions = $"{admin},{PermissionType.SiteManagement.Name},{PermissionType.SuperUser.Name}" });

        modelBuilder.Entity<Organisation>().HasData(new Organisation { Id = SiteOrganisationId, Name = "Site administration" });
        var superAdmin = new User
        {
            Id = SuperAdminId, Email = config.Value.SuperAdminEmail, FirstName = "Super", LastName = "Admin",
            OrganisationId = SiteOrganisationId, Status = AccoutActivationStatus.Activated
        };
        // PasswordHasher uses a random salt, so each model build produces a different hash for the
        // same password.
        superAdmin.PasswordHash = new PasswordHasher<User>().HashPassword(superAdmin, config.Value.SuperAdminPassword);
        modelBuilder.Entity<User>().HasData(superAdmin);
        // Sets up the many-to-many join from users to roles, with no navigation back from Role. It
        // also seeds the row that gives the super admin the SuperAdmin role. The anonymous
        // object's UserId and RolesId must match the join table's key names.
        modelBuilder.Entity<User>().HasMany(u => u.Roles).WithMany()
            .UsingEntity(join => join.HasData(new { UserId = SuperAdminId, RolesId = Role.SuperAdminId }));
    }
}
