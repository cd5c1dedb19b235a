/*
 * Read models for subscriptions. FromEntity is an expression tree, not a compiled delegate, so EF
 * Core can turn it into SQL that reads only these columns through the organisation and plan joins.
 * SubscriptionCreateDTO has no members.
 */
using System.Linq.Expressions;
using LANBERO.Domain.Entities;
using LANBERO.Shared.Enums;

namespace LANBERO.Application.Web.UseCases.Subscriptions.DTO;

public class SubscriptionCreateDTO
{
}

public class SubscriptionDTO
{
    public static readonly Expression<Func<Subscription, SubscriptionDTO>> FromEntity = s => new SubscriptionDTO
    {
        Id = s.Id, OrganisationName = s.Organisation.Name, PlanName = s.Plan.Name, Cycle = s.Cycle, State = s.State,
        Amount = s.Amount, StartDate = s.StartDate, EndDate = s.EndDate
    };

    public Guid Id { get; set; }
    public string OrganisationName { get; set; }
    public string PlanName { get; set; }
    public BillingCycle Cycle { get; set; }
    public SubscriptionState State { get; set; }
    public decimal Amount { get; set; }
    public DateTime? StartDate { get; set; }
    public DateTime? EndDate { get; set; }
}
