/*
 * Exposes version-1 endpoints for signing in and for renewing an access token. Each forwards a
 * command through MediatR and maps its result to an HTTP status. Sign-in is open to anonymous
 * callers. Refresh builds its command from the caller's claims and the bearer token in the
 * request.
 */
using System;
using System.Threading.Tasks;
using Asp.Versioning;
using LANBERO.Application.Web.UseCases.Users.Authenticate;
using LANBERO.Application.Web.UseCases.Users.Authenticate.DTO;
using LANBERO.Domain.Service.Providers.Http;
using LANBERO.Domain.ValueObjects;
using JWTTokenHelper;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace LANBERO.Web.Controllers
{
    [ApiController]
    [ApiVersion("1")]
    [Route("[controller]")]
    public class AuthenticateController : ControllerBase
    {
        private readonly ISender sender;

        public AuthenticateController(ISender sender) =>
            this.sender = sender;

        /// <summary>
        /// Login
        /// </summary>
        /// <param name="credentialsDto"></param>
        /// <returns></returns>
        [HttpPost]
        [AllowAnonymous]
        [Produces("application/json")]
        [Consumes("application/json")]
        [ProducesResponseType(typeof(UserToken), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        public async Task<IActionResult> Post([FromBody] UserCredentialDTO credentialsDto)
        {
            // A null token from the handler is returned as 204 No Content, not as an error.
            UserToken userToken = await this.sender.Send(new AuthenticateUserCommand { UserCredential = credentialsDto });

            return userToken == null ? NoContent() : Ok(userToken);
        }

        /// <summary>
        /// Refresh a users token
        /// </summary>
        /// <returns></returns>
        [HttpPost("refresh-token")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(UserToken), 200)]
        [ProducesResponseType(400)]
        [ProducesResponseType(401)]
        public async Task<IActionResult> RefreshToken()
        {
            var idString = HttpContextProvider.Current.User.Identity?.GetValue(System.Security.Claims.ClaimTypes.NameIdentifier);

            // A missing or malformed id claim leaves id as Guid.Empty rather than failing here;
            // the organisation id below behaves the same way.
            Guid.TryParse(idString, out var id);

            // The organisation id is read from the group claim.
            var org = HttpContextProvider.Current.User.Identity?.GetValue("http://schemas.xmlsoap.org/claims/Group");

            Guid.TryParse(org, out var orgId);

            var emailAddress = HttpContextProvider.Current.User.Identity?.GetValue(System.Security.Claims.ClaimTypes.Email);

            // Strips the "Bearer " prefix with an exact, case-sensitive replace. With no
            // Authorization header, the token is an empty string.
            string token = Request.Headers["Authorization"].ToString().Replace("Bearer ", "");
            var userToken = await this.sender.Send(new RefreshTokenCommand
            {
                EmailAddress = emailAddress ?? "",
                OrganisationId = orgId,
                Token = token,
                UserId = id
            });

            // Unlike sign-in, a null result here gives 400 with a plain text message.
            return userToken == null ? BadRequest("Unable to refresh token") : Ok(userToken);
        }
    }
}
