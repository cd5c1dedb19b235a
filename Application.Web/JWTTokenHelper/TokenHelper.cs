/*
 * Issues and validates the app's JWTs. CreateToken signs a one-hour HMAC-SHA256 token carrying the
 * user id, email and organisation id. AddSmartAuthenticationService registers bearer
 * authentication that checks issuer, audience and signature from the JwtConfig section. Both sides
 * derive the symmetric key from the UTF-8 bytes of a string, so the provider's signing key and
 * JwtConfig.JwtKey must hold the same text for issued tokens to validate.
 */
using System.Security.Claims;
using System.Security.Principal;
using System.Text;
using LANBERO.Application.Common.Providers;
using LANBERO.Domain.ValueObjects;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace JWTTokenHelper;

public class JwtConfig
{
    public string JwtKey { get; set; }
    public string Audience { get; set; }
    public string Issuer { get; set; }
}

public static class TokenHelper
{
    /// <summary>
    /// Claim type for the organisation id, read back by HttpContextProvider.GetOrganisationId.
    /// </summary>
    public const string GroupClaim = "http://schemas.xmlsoap.org/claims/Group";

    public static string GetValue(this IIdentity identity, string claimType) =>
        (identity as ClaimsIdentity)?.FindFirst(claimType)?.Value;

    public static UserToken CreateToken(this IJwtConfigProvider config, Guid userId, string email, Guid organisationId)
    {
        var expires = DateTime.UtcNow.AddHours(1);
        var token = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity(new[]
            {
                new Claim(ClaimTypes.NameIdentifier, userId.ToString()),
                new Claim(ClaimTypes.Email, email ?? ""),
                new Claim(GroupClaim, organisationId.ToString())
            }),
            Expires = expires,
            Issuer = config.Issuer,
            Audience = config.Audience,
            SigningCredentials = new SigningCredentials(SigningKey(config.GetSigningKey()), SecurityAlgorithms.HmacSha256)
        });
        return new UserToken(token, expires);
    }

    public static void AddSmartAuthenticationService(this WebApplicationBuilder builder)
    {
        // A missing section yields an empty config, and a null key is replaced by an empty string,
        // so registration itself does not throw.
        var config = builder.Configuration.GetSection(nameof(JwtConfig)).Get<JwtConfig>() ?? new();
        builder.Services.AddAuthentication("Bearer").AddJwtBearer("Bearer", options =>
            options.TokenValidationParameters = new TokenValidationParameters
            {
                ValidIssuer = config.Issuer,
                ValidAudience = config.Audience,
                IssuerSigningKey = SigningKey(config.JwtKey ?? "")
            });
    }

    private static SymmetricSecurityKey SigningKey(string key) => new(Encoding.UTF8.GetBytes(key));
}
