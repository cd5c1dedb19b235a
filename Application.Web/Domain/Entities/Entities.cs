/*
 * Entity model for organisations, their admins, roles, plans, paid subscriptions and uploaded
 * user-import files; every class here inherits a Guid id and an event list from BaseEntity. A
 * subscription links an organisation to a plan with its billing cycle, amount and state. Roles
 * hold their permissions as one comma-separated string, which RolesProvider splits.
 */
using LANBERO.Domain.Common;
using LANBERO.Domain.Web.Entities.UserAggregate;
using LANBERO.Shared.Enums;

namespace LANBERO.Domain.Entities;

public class Organisation : BaseEntity
{
    public string Name { get; set; }
    public Guid? PlanId { get; set; }
    public List<OrganisationAdmin> Admins { get; set; } = new();
}

public class OrganisationAdmin : BaseEntity
{
    public Guid OrganisationId { get; set; }
    public Guid AdminId { get; set; }
    public User Admin { get; set; }
}

public class Role : BaseEntity
{
    /// <summary>
    /// Fixed ids that let DbContextBase seed these two roles and attach SuperAdmin to the seeded
    /// user.
    /// </summary>
    public static readonly Guid AdminId = new("a1000000-0000-0000-0000-000000000001");
    public static readonly Guid SuperAdminId = new("a1000000-0000-0000-0000-000000000002");

    public string Name { get; set; }
    public string Permissions { get; set; }
}

public class Plan : BaseEntity
{
    public string Name { get; set; }
    public decimal MonthlyPrice { get; set; }
    public decimal YearlyPrice { get; set; }
    /// <summary>
    /// A semicolon-separated list, as seeded in DbContextBase and split by FeaturesJsonConverter.
    /// </summary>
    public string Features { get; set; }
}

public class Subscription : BaseEntity
{
    public Guid OrganisationId { get; set; }
    public Organisation Organisation { get; set; }
    public Guid PlanId { get; set; }
    public Plan Plan { get; set; }
    public BillingCycle Cycle { get; set; }
    public decimal Amount { get; set; }
    public SubscriptionState State { get; set; }
    public string StripeSessionId { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
}

public class UserImportFile : BaseEntity
{
    public string FileLocation { get; set; }
    public Guid OrganisationId { get; set; }
    public Organisation Organisation { get; set; }
}
