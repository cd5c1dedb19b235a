/*
 * Pairs an issued token string with its expiry time.
 */
namespace LANBERO.Domain.ValueObjects;

public record UserToken(string Token, DateTime Expires);
