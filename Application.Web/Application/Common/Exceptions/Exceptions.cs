/*
 * Exceptions the handlers throw: a validation failure that carries messages keyed by field name, a
 * not-found signal and a forbidden-access signal.
 */
namespace LANBERO.Application.Common.Exceptions;

public class ValidationException(IDictionary<string, string[]> errors) : Exception("One or more validation failures have occurred.")
{
    public IDictionary<string, string[]> Errors { get; } = errors;
}

public class NotFoundException(string message) : Exception(message);

public class ForbiddenAccessException : Exception;
