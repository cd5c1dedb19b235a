/*
 * Exception types for domain-rule failures, duplicate items and refused account access; the last
 * also carries the account's activation status.
 */
using LANBERO.Shared.Enums;

namespace LANBERO.Domain.Exceptions;

public class DomainException(string message) : Exception(message);

public class DuplicateItemException(string message) : Exception(message);

public class AccountAccessException(string message, AccoutActivationStatus status) : Exception(message)
{
    public AccoutActivationStatus AccoutActivationStatus { get; } = status;
}
