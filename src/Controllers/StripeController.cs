/*
 * Serves Stripe payment endpoints. The webhook verifies the raw request body against the
 * Stripe-Signature header using Stripe.net's EventUtility. The confirm and init endpoints forward
 * the payment session data to MediatR handlers, together with the user and organisation ids from
 * the request context.
 */
using Asp.Versioning;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Stripe;
using LANBERO.Application.Web.UseCases.Payments.Stripe.Commands;
using LANBERO.Domain.Service.Providers.Http;
using LANBERO.Shared.DTOs.Stripe;



namespace LANBERO.Web.Controllers;

[AllowAnonymous]
[ApiController]
[Route("[controller]")]
[ApiVersion("1")]
public class StripeController : ControllerBase
{
    private readonly ISender sender;
    /// <summary>
    /// Signing secret passed to ConstructEvent; webhook payloads verify only if they were signed
    /// with the matching secret.
    /// </summary>
    private const string endpointSecret = "<stripe-webhook-secret>"; // Replace with your Stripe webhook secret

    public StripeController(ISender sender)
    {
        this.sender = sender;
    }

    [HttpPost("webhook")]
    [Produces("application/json")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    public async Task<IActionResult> WebHook()
    {
        // The body is read as the exact raw string because the signature is checked over these
        // bytes; parsing and re-serialising first would break verification.
        var json = await new StreamReader(HttpContext.Request.Body).ReadToEndAsync();
        try
        {
            // Throws StripeException on a signature mismatch, or on an API version mismatch
            // because throwOnApiVersionMismatch is true; the catch below turns either into 400.
            var stripeEvent = EventUtility.ConstructEvent(json, Request.Headers["Stripe-Signature"], endpointSecret, throwOnApiVersionMismatch: true);

            if (stripeEvent.Type != "Succeded")
            {
                Console.WriteLine("Unhandled event type: {0}", stripeEvent.Type);
            }

            return Ok();
        }
        catch (StripeException e)
        {
            // Invalid signature
            return BadRequest();
        }

    }

    //-------------------CONFIRM PAYMENT--------------------//
    [HttpPost("confirm")]
    [Produces("application/json")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [ProducesResponseType(401)]
    public async Task<IActionResult> ConfirmPayment([FromBody] PaymentSessionStatusRequest model)
    {
        var id=HttpContextProvider.GetId();
        var orgId=HttpContextProvider.GetOrganisationId();
        await sender.Send(new ConfirmPaymentCommand()
        {
            PaymentSession=model,
            UserId=id,
            OrgId=orgId
        });
        // Returns true whenever the handler completes; failures reach the client only as
        // exceptions from Send.
        return Ok(true);
    }

    //----------------INITIALIZE PAYMENT-----------------//
    [HttpPost("init")]
    [Produces("application/json")]
    [ProducesResponseType(200, Type = typeof(PaymentSessionResponse))]
    [ProducesResponseType(400)]
    [ProducesResponseType(404)]
    [ProducesResponseType(401)]
    public async Task<IActionResult> InitializePayment([FromBody] PaymentSessionRequest model)
    {
        // A null model or a null SessionId interpolates to an empty string and gives 400, while
        // Guid.Empty formats as "00000000-0000-0000-0000-000000000000" and passes.
        if(string.IsNullOrWhiteSpace($"{model?.SessionId}"))
        {
            return BadRequest();
        }
        
        // After the check above SessionId has a value, so the ?? Guid.Empty fallback is not
        // reached.
        var result= await sender.Send(new InitializePaymentCommand()
        {
            SessionId=model.SessionId??Guid.Empty,
            OrgId=HttpContextProvider.GetOrganisationId(),
        });

        return Ok(result);
    }
}
