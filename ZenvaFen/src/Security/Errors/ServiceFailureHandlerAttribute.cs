/*
 * Turns exceptions thrown from MVC actions into JSON ErrorResponse results, each with a fresh
 * upper-case correlation GUID, a message, a Reason label and an HTTP status. OnException hands the
 * context to the static handler. The handler tests known exception types in a fixed order; for the
 * first five it also looks one level into InnerException. Most branches log the correlation with a
 * stack trace, then SetExceptionResult stores a JsonResult on the context. Finally the exception
 * is marked handled so MVC uses that result.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System.Net;
using Newtonsoft.Json;
using System.Runtime.ExceptionServices;
using System;
using Microsoft.Extensions.Logging;
using ZenvaFen.Dependency;
using ZenvaFen.Session;

namespace ZenvaFen.Security.Errors
{
    public class ServiceFailureHandlerAttribute : ExceptionFilterAttribute
    {
        private readonly ILogger<ServiceFailureHandlerAttribute> _logger;

        public ServiceFailureHandlerAttribute(ILogger<ServiceFailureHandlerAttribute> logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// The Result is set first and then ExceptionHandled is flagged. Without the flag, MVC
        /// would treat the exception as unhandled and ignore the JSON result.
        /// </summary>
        public override void OnException(ExceptionContext context)
        {
            HandleExceptionAsync(context, _logger);
            context.ExceptionHandled = true;
        }

        private static void HandleExceptionAsync(
            ExceptionContext context,
            ILogger<ServiceFailureHandlerAttribute> sysLogger)
        {
            // One GUID per failure appears both in the client's response and in the log line, so
            // the two can be matched.
            string correlationID = Guid.NewGuid().ToString().ToUpper();
            var exception = context.Exception;

            // Matches the exception itself or only its direct inner exception. Deeper nesting
            // falls through to later branches or to the generic case at the end.
            if (exception is AuthenticationFailure || (exception.InnerException != null && exception.InnerException is AuthenticationFailure))
            {
                if (!(exception is AuthenticationFailure))
                {
                    // Unwraps so that the message and stack trace reported are those of the inner
                    // AuthenticationFailure, not its wrapper.
                    exception = (AuthenticationFailure)(exception.InnerException);
                }
                ErrorResponse responseObj = new ErrorResponse(correlationID, exception.Message);
                // A failure while logging is swallowed so that the 401 response is still produced.
                try
                {
                    string errorMessage = $"Correlation ({correlationID}) - {exception.Message}\n{exception.StackTrace}";
                    sysLogger.LogError(errorMessage);
                }
                catch (Exception)
                {
                }
                responseObj.Reason = "Authentication Failure";
                SetExceptionResult(
                context,
                responseObj,
                HttpStatusCode.Unauthorized);
            }else if (exception is TDSFailureException || (exception.InnerException != null && exception.InnerException is TDSFailureException))
            {
                if (!(exception is TDSFailureException))
                {
                    exception = (TDSFailureException)(exception.InnerException);
                }
                // The client sees TDSMessage, while the log entry below may also carry Message.
                ErrorResponse responseObj = new ErrorResponse(correlationID, ((TDSFailureException)exception).TDSMessage);
                try
                {
                    TDSFailureException tex = (TDSFailureException)exception;
                    // When TDSMessage and Message differ, the log holds Message in parentheses,
                    // then the correlation line with TDSMessage. When they are equal, only Message
                    // is logged.
                    string errorMessage = tex.TDSMessage != tex.Message ? $"({exception.Message})\nCorrelation ({correlationID}) - {tex.TDSMessage}\n{exception.StackTrace}" : $"Correlation ({correlationID}) - {exception.Message}\n{exception.StackTrace}";
                    sysLogger.LogError(errorMessage);
                }
                catch (Exception)
                {
                }
                responseObj.Reason = "Information";
                SetExceptionResult(
                context,
                responseObj,
                HttpStatusCode.InternalServerError);
            } else if (exception is ApiException || (exception.InnerException != null && exception.InnerException is ApiException))
            {
                if (!(exception is ApiException))
                {
                    exception = (ApiException)(exception.InnerException);
                }
                // The Response text takes precedence; Message is used only when Response is null
                // or empty.
                String responseMessage = ((ApiException)exception).Response;
                HttpStatusCode errorCode = HttpStatusCode.InternalServerError;
                if (string.IsNullOrEmpty(responseMessage))
                    responseMessage = exception.Message;
                try
                {
                    // Keeps only the first line and removes the "System.Exception: " text. For
                    // example, "System.Exception: status 401\n at ..." becomes "status 401".
                    responseMessage = responseMessage.Split("\n")[0];
                    responseMessage = responseMessage.Replace("System.Exception: ", "");
                }
                catch (Exception) { }
                // Any message that contains "status" in any case and also contains "401" is
                // replaced by a session-expired text and answered with 401 instead of 500. For
                // example, "Response Status 401" matches.
                if (responseMessage.ToLower().Contains("status") && responseMessage.Contains("401"))
                {
                    responseMessage = "Your session has expired.";
                    errorCode = HttpStatusCode.Unauthorized;
                }
                try
                {
                    string errorMessage = $"Correlation ({correlationID}) - {responseMessage}\n{exception.StackTrace}";
                    sysLogger.LogError(errorMessage);
                }
                catch (Exception)
                {
                }
                ErrorResponse responseObj = new ErrorResponse(correlationID, responseMessage);
                responseObj.Reason = "Server Error";
                SetExceptionResult(
                context,
                responseObj,
                errorCode);
            } else if (exception is InvalidInputException || (exception.InnerException != null && exception.InnerException is InvalidInputException))
            {
                if (!(exception is InvalidInputException))
                {
                    exception = (InvalidInputException)(exception.InnerException);
                }
                // The InvalidInputException message goes to the client unchanged, but the status
                // stays 500, not a client-error code.
                ErrorResponse responseObj = new ErrorResponse(correlationID, exception.Message);
                try
                {
                    string errorMessage = $"Correlation ({correlationID}) - {exception.Message}\n{exception.StackTrace}";
                    sysLogger.LogError(errorMessage);
                }
                catch (Exception)
                {
                }
                responseObj.Reason = "Invalid Input";
                SetExceptionResult(
                context,
                responseObj,
                HttpStatusCode.InternalServerError);
            }else if (exception is CacheStaleException || (exception.InnerException != null && exception.InnerException is CacheStaleException))
            {
                // This branch and the two after it neither unwrap nor log: the outer exception's
                // message is returned. The last two match only the exception itself, not its inner
                // one.
                ErrorResponse responseObj = new ErrorResponse(correlationID, exception.Message);
                responseObj.Reason = "DOCacheStaleException";
                SetExceptionResult(
                context,
                responseObj,
                HttpStatusCode.ExpectationFailed);
            } else if (exception is SessionExpiredException)
            {
                ErrorResponse responseObj = new ErrorResponse(correlationID, exception.Message);
                responseObj.Reason = "SessionExpiredException";
                SetExceptionResult(
                context,
                responseObj,
                HttpStatusCode.NotAcceptable);
            }
            else if (exception is FileMissingException)
            {
                ErrorResponse responseObj = new ErrorResponse(correlationID, exception.Message);
                responseObj.Reason = "ExpectedFileException";
                SetExceptionResult(
                context,
                responseObj,
                HttpStatusCode.FailedDependency);
            }
            else
            {
                // Walks to the innermost exception. For example, a wrapper around A, which wraps
                // B, reports B's message and stack trace.
                while (exception.InnerException != null)
                    exception = exception.InnerException;
                string message = exception != context.Exception && !exception.Message.ToLower().Contains("exception has been thrown by the target of an invocation") ? exception.Message + ", " : "";
                message += exception.Message;
                var responseObj = new ErrorResponse(correlationID, message);
                responseObj.Reason = "Application Error";
                try
                {
                    string errorMessage = $"Correlation ({correlationID}) - {exception.Message}\n{exception.StackTrace}";
                    sysLogger.LogError(errorMessage);
                }
                catch (Exception)
                {
                }
                SetExceptionResult(
                context,
                responseObj,
                HttpStatusCode.InternalServerError);
            }
        }

        private static void SetExceptionResult(
        ExceptionContext context,
        ErrorResponse response,
        HttpStatusCode code)
        {
            // The status enum is cast to its numeric code, so Unauthorized gives 401. The
            // ErrorResponse object becomes the JSON body.
            context.Result = new JsonResult(response)
            { StatusCode = (int?)code };
        }
    }

}
