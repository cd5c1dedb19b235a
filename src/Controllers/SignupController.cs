/*
 * Exposes anonymous signup and subscription endpoints. Each one turns route, body or
 * request-context values into a MediatR request and sends it through the injected ISender. The
 * handler's result is returned as JSON or mapped to a status code. The organisation and user ids
 * come from HttpContextProvider rather than from the client payload. SelectPlan issues a payment
 * session id that GetPaymentSummary and StripeController's init endpoint accept back. ConfirmOTP
 * and ActivateAccount both end in the same activation command.
 */
using Asp.Versioning;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using LANBERO.Application.Web.UseCases.ApplicationSettings.Commands;
using LANBERO.Application.Web.UseCases.Users.Account;
using LANBERO.Application.Web.UseCases.Users.Account.DTO;
using LANBERO.Application.Web.UseCases.Users.Authenticate.DTO;
using LANBERO.Application.Web.UseCases.Users.Authenticate.First;
using LANBERO.Application.Web.UseCases.Users.Signup;
using LANBERO.Domain.Service.Providers.Http;
using LANBERO.Domain.ValueObjects;
using LANBERO.Shared.DTOs;
using LANBERO.Shared.DTOs.Stripe;
using LANBERO.Shared.DTOs.Users;
using LANBERO.Shared.DTOs.Users.Claim;
using LANBERO.Shared.Enums;

namespace LANBERO.Web.Controllers;

[ApiController]
[Route("[controller]")]
[ApiVersion("1")]
[AllowAnonymous]
public class SignupController : ControllerBase
{
    /// <summary>
    /// Only dependency; every action forwards to it, so validation, persistence and failure
    /// behaviour are decided by the handlers, not here.
    /// </summary>
    private readonly ISender sender;

    public SignupController(ISender sender)
    {
        this.sender = sender;
    }

    [HttpPost("init")]
    [Produces("application/json")]
    [ProducesResponseType(200, Type = typeof(UserToken))]
    [ProducesResponseType(400)]
    public async Task<IActionResult> InitializeSignup()
    {
        // The command carries no input, and the token the handler produces is returned unchanged
        // with 200.
        var token=await sender.Send(new IntSignupCommand());
        return Ok(token);
    }
    //---------------------SUBSCRIPTION PROCESS---------------------//

    [HttpPost("subscribe/payment-summary/{sessionId}")]
    [ProducesResponseType(200, Type = typeof(PaymentSummaryResponse))]
    [ProducesResponseType(400)]
    public async Task<IActionResult> GetPaymentSummary([FromRoute] Guid sessionId)
    {
        
        // The route supplies only the session; the organisation is taken from the request context,
        // so the summary is looked up for that pair.
        var sum = await sender.Send(new GetPaymentSummaryQuery() { OrgId = HttpContextProvider.GetOrganisationId(), SessionId = sessionId });
        return Ok(sum);
    }

    //---------------------SELECT PLAN---------------------//
    [HttpPost("subscribe/{planId}/{cycle}")]
    [Produces("application/json")]
    [ProducesResponseType(200, Type = typeof(PaymentSessionRequest))]
    [ProducesResponseType(400)]
    public async Task<IActionResult> SelectPlan([FromRoute] Guid planId, [FromRoute] BillingCycle cycle)
    {
        var result = await sender.Send(new SelectPlanCommand() { OrgId = HttpContextProvider.GetOrganisationId(), PlanId = planId, Cycle=cycle});
        // The handler's result is wrapped as SessionId in a PaymentSessionRequest, the same type
        // StripeController.InitializePayment reads, so a client can pass this body straight back
        // to start payment.
        return Ok(new PaymentSessionRequest() { SessionId = result });
    }

    //---------------------GET PAYMENT SESSION TOKEN---------------------//

    [HttpPost("subscribe/get-token")]
    [Produces("application/json")]
    [Consumes("application/json")]
    [ProducesResponseType(200, Type = typeof(UserToken))]
    [ProducesResponseType(400)]
    public async Task<IActionResult> GetToken([FromBody] UserCredentialDTO credentialsDto)
    {
        try
        {
            var token =await sender.Send(new UserRegistrationTokenQuery() { UserCredential = credentialsDto });

            // A null token is answered with 204 and no body rather than 200 with an empty value.
            if (token == null)
            {
                return NoContent();
            }

            return Ok(token);
        }
        catch
        {

            throw;
        }
    }


    //----------------SUBSCRIBE-------------------//
    [HttpPost("subscribe")]
    [Produces("application/json")]
    [Consumes("application/json")]
    [ProducesResponseType(200, Type =typeof(UserToken))]
    [ProducesResponseType(400)]
    public async Task<IActionResult> Subscribe([FromBody] UserSignupDTO signupDTO)
    {
        // signupDTO.User and signupDTO.Password must be non-null because their members are read
        // directly; only a null password string is replaced by an empty one.
        var resp = await sender.Send(new UserSignUpWithPlanCommand()
        {
            Email=signupDTO.User.Email,
            FirstName=signupDTO.User.FirstName,
            LastName=signupDTO.User.LastName,
            Password=signupDTO.Password.Password??string.Empty,
            OrganisationName=signupDTO.OrganisationName,
            PlanId=signupDTO.PlanId,
        });

        // A null handler response is the only failure signal here and becomes 400.
        if (resp == null)
        {
            return BadRequest();
        }
        return Ok(resp);
    }

    //---------------SELF-SIGNUP-------------------//
    
    [HttpPost("confirm/{otp}")]
    [Produces("application/json")]
    [Consumes("application/json")]
    [ProducesResponseType(200, Type = typeof(AccoutActivationStatus))]
    [ProducesResponseType(400)]
    public async Task<IActionResult> ConfirmOTP([FromRoute] string otp)
    {

        // The user and organisation come from the request context; only the OTP travels in the
        // route, and IsOtp marks the activation as OTP-based.
        var id = HttpContextProvider.GetId();
        var orgId = HttpContextProvider.GetOrganisationId();
        var result = await sender.Send(new ActivationCommand()
        {
            ActivationDTO = new AccountActivationDTO
            {
                IsOtp = true,
                OtpCode = otp,
            },
            OrgId = orgId,
            UserId = id,
        });
        return Ok(result);
    }

    [HttpPost]
    [Produces("application/json")]
    [Consumes("application/json")]
    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    public async Task<IActionResult> Post([FromBody] UserSignupDTO signupDTO)
    {
       // Builds the same fields as Subscribe but without a PlanId.
       var result= await sender.Send(new UserSignup()
        {
            Email=signupDTO.User.Email,
            FirstName=signupDTO.User.FirstName,
            LastName=signupDTO.User.LastName,
            Password=signupDTO.Password.Password??string.Empty,
            OrganisationName=signupDTO.OrganisationName,
        });

        // Guid.Empty is treated as failure; on success the new id is not returned, only a bare
        // 200.
        if(result == Guid.Empty)
        {
            return BadRequest();
        }   

        return Ok();
    }

    [ProducesResponseType(200)]
    [ProducesResponseType(400)]
    [HttpPost("activate-account")]
    public async Task<IActionResult> ActivateAccount([FromBody] AccountActivationDTO activationDTO)
    {
        // Unlike ConfirmOTP, no UserId or OrgId is set, so the handler has only the
        // client-supplied DTO to work from.
        var result= await sender.Send(new ActivationCommand()
        {
            ActivationDTO = activationDTO
        });
        
        return Ok(result);
    }
}
