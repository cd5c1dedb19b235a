/*
 * Turns exceptions thrown by controller actions into JSON responses. A table built in the
 * constructor maps each known exception type to a handler, which sets the result to a problem body
 * with a matching status code. Domain and validation errors get 400, not found gets 404,
 * unauthorized and account access get 401, and forbidden gets 403. Any other type falls through to
 * a 500 response whose body lists the exception message.
 */
using LANBERO.Application.Common.Exceptions;
using LANBERO.Domain.Exceptions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace LANBERO.Web.Filters
{
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
    public class CustomExceptionFilterAttribute : ExceptionFilterAttribute
    {
        /// <summary>
        /// Keyed by exact runtime type, so a subclass of a registered exception does not find its
        /// parent's handler.
        /// </summary>
        private readonly Dictionary<Type, Action<ExceptionContext>> _exceptionHandlers;

        public CustomExceptionFilterAttribute()
        {
            // Register known exception types and handlers.
            _exceptionHandlers = new Dictionary<Type, Action<ExceptionContext>>
            {
                { typeof(DomainException), HandleDomainException },
                { typeof(ValidationException), HandleValidationException },
                { typeof(NotFoundException), HandleNotFoundException },
                { typeof(UnauthorizedAccessException), HandleUnauthorizedAccessException },
                { typeof(ForbiddenAccessException), HandleForbiddenAccessException },
                { typeof(AccountAccessException), HandleAccountAccessException },
            };
        }

        private void HandleAccountAccessException(ExceptionContext context)
        {
            var exception = context.Exception as AccountAccessException;

            // Unlike the other handlers, this body also carries the account activation status. Its
            // message comes from the innermost exception.
            context.Result = new ObjectResult(new {
                Message = exception.GetBaseException().Message,
                Title = "Access denied",
                Status = 401,
                Type = "https://tools.ietf.org/html/rfc7231#section-6.5.1",
                Exception = nameof(AccountAccessException),
                AccountActivationStatus = exception.AccoutActivationStatus,
            })
            {
                // Set explicitly because the body is an anonymous object. For ProblemDetails
                // values, ObjectResult takes the status from the Status property instead.
                StatusCode = 401
            };
        }

        /// <summary>
        /// The sync and async entry points run the same mapping, so the result is the same
        /// whichever one the framework calls.
        /// </summary>
        public override void OnException(ExceptionContext context)
        {
            HandleException(context);

            base.OnException(context);
        }

        public override Task OnExceptionAsync(ExceptionContext context)
        {
            HandleException(context);

            return base.OnExceptionAsync(context);
        }

        private void HandleException(ExceptionContext context)
        {
            var type = context.Exception.GetType();
            // For example, a NotFoundException gives a 404, while a subclass of it, or an
            // InvalidOperationException, skips this branch and gets a 500.
            if (_exceptionHandlers.ContainsKey(type))
            {
                _exceptionHandlers[type].Invoke(context);
                return;
            }

            // The status and content type are written to the response directly. The JSON body is
            // an object with an Errors array holding the single exception message.
            context.HttpContext.Response.ContentType = "application/json";
            context.HttpContext.Response.StatusCode = (int)HttpStatusCode.InternalServerError;

            context.Result = new JsonResult(new
            {
                Errors = new[] { context.Exception.Message },
            });
        }

        private void HandleDomainException(ExceptionContext context)
        {
            var exception = context.Exception as DomainException;
            // Detail uses the base exception's message, so the client sees the text of the
            // innermost wrapped exception.
            context.Result = new ObjectResult(new ProblemDetails
            {
                Detail = exception.GetBaseException().Message,
                Title = "Validation",
                Status = 400,
                Type = "https://tools.ietf.org/html/rfc7231#section-6.5.1"
            });
        }

        private void HandleValidationException(ExceptionContext context)
        {
            var exception = context.Exception as ValidationException;

            // The exception's Errors fill the errors map of the validation problem body.
            context.Result = new ObjectResult(new ValidationProblemDetails(exception.Errors)
            {
                Title = "Validation",
                Status = 400,
                Type = "https://tools.ietf.org/html/rfc7231#section-6.5.1"
            });
        }

        private void HandleNotFoundException(ExceptionContext context)
        {
            var exception = context.Exception as NotFoundException;

            context.Result = new NotFoundObjectResult(new ProblemDetails()
            {
                Status = 404,
                Type = "https://tools.ietf.org/html/rfc7231#section-6.5.4",
                Title = "The specified resource was not found.",
                Detail = exception.Message
            });
        }

        private void HandleUnauthorizedAccessException(ExceptionContext context)
        {
            // No detail is sent; the body carries only the status, title and type.
            context.Result = new UnauthorizedObjectResult(new ProblemDetails()
            {
                Status = 401,
                Title = "Unauthorized",
                Type = "https://tools.ietf.org/html/rfc7235#section-3.1"
            });
        }

        private void HandleForbiddenAccessException(ExceptionContext context)
        {
            context.Result = new ObjectResult(new ProblemDetails()
            {
                Status = 403,
                Title = "Forbidden",
                Type = "https://tools.ietf.org/html/rfc7231#section-6.5.3"
            });
        }
    }
}
