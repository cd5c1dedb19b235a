/*
 * Request and response shapes for the payment flow. They carry the subscription id chosen for
 * payment, the checkout session id and URL, a session status query, and the plan summary shown
 * before paying.
 */
using LANBERO.Shared.Enums;
using LANBERO.Shared.Models;

namespace LANBERO.Shared.DTOs.Stripe;

public class PaymentSessionRequest
{
    public Guid? SessionId { get; set; }
}

public class PaymentSessionResponse
{
    public string SessionId { get; set; }
    public string Url { get; set; }
}

public class PaymentSessionStatusRequest
{
    public string SessionId { get; set; }
}

public class PaymentSummaryResponse
{
    public string PlanName { get; set; }
    public BillingCycle Cycle { get; set; }
    public decimal Amount { get; set; }
    public Features Features { get; set; }
}
