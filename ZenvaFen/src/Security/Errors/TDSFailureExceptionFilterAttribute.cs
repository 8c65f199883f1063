/*
 * Turns unhandled MVC exceptions into JSON error responses that carry a new upper-case correlation
 * ID. OnException passes the context to HandleExceptionAsync, which picks the status and reason,
 * logs, and sets context.Result through SetExceptionResult; OnException then marks the exception
 * handled so MVC does not rethrow it.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using System.Net;

namespace ZenvaFen.Security.Errors
{
	/// <summary>
	/// Common Error handing middleware for all Errors
	/// </summary>
	public class TDSFailureExceptionFilterAttribute : ExceptionFilterAttribute
	{
		private readonly ILogger<TDSFailureExceptionFilterAttribute> _logger;
		public TDSFailureExceptionFilterAttribute(ILogger<TDSFailureExceptionFilterAttribute> logger)
		{
			_logger = logger;
		}

		public override void OnException(ExceptionContext context)
		{
			HandleExceptionAsync(context, _logger);
			context.ExceptionHandled = true;
		}

		private static void HandleExceptionAsync(ExceptionContext context, ILogger<TDSFailureExceptionFilterAttribute> sysLogger)
		{
			//Create correlation ID
			string correlationID = Guid.NewGuid().ToString().ToUpper();

			//Get exception from errors
			Exception exception = context.Exception;

			// Only the exact AuthenticationFailure type matches, not its subclasses, and it
			// returns 401 with the outer message, before inner exceptions are unwrapped and
			// without logging.
			if (exception.GetType() == typeof(AuthenticationFailure)) //Authentication error
			{
				var errResObject = new ErrorResponse(correlationID, exception.Message);
				errResObject.Reason = "Application Error";

				SetExceptionResult(context, errResObject, HttpStatusCode.Unauthorized);
				return;
			}

			//Retrieve innermost error...
			while (exception.InnerException is not null)
				exception = exception.InnerException;

			var httpStatus = HttpStatusCode.InternalServerError;
			var errResponse = new ErrorResponse(correlationID, exception.Message);
			errResponse.Reason = "Application Error";

			// Only the innermost exception's type is checked, so an InvalidInputException wrapped
			// in another exception still gives 406 Not Acceptable, while every other type stays
			// 500.
			if (exception.GetType() == typeof(InvalidInputException))
			{
				httpStatus = HttpStatusCode.NotAcceptable;
				errResponse.Reason = "Invalid Input Error";
			}

			// Any exception raised while reading claims or logging is swallowed, so the JSON
			// response is still set afterwards.
			try
			{
				string sessionIDs = $"SchoolID={ZenvaFen.Session.SessionAccess.GetClaim("SchoolID")} / ClientSystemID={ZenvaFen.Session.SessionAccess.GetClaim("ClientSystemID")}";
				string errorMessage = $"Correlation ({correlationID}) - {exception.Message}\n{sessionIDs}\n{exception.StackTrace}";
				sysLogger.LogError(errorMessage);
			}
			catch (Exception)
			{
			
			}

			SetExceptionResult(context, errResponse, httpStatus);
		}

		private static void SetExceptionResult(ExceptionContext context, ErrorResponse response, HttpStatusCode code)
		{
			context.Result = new JsonResult(response)
			{
				StatusCode = (int)code
			};
		}
	}
}
