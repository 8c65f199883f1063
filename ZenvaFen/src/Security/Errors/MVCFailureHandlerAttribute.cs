/*
 * Exception filter that turns an authentication failure anywhere in MVC handling into a sign-out.
 * When the thrown exception, or its direct inner exception, is an AuthenticationFailure, it
 * deauthenticates through the resolved IIdentityProvider, clears the current session and redirects
 * to the application root. Only then is the exception marked handled; any other exception is left
 * unhandled so the rest of the pipeline still deals with it.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using ZenvaFen.Dependency;
using ZenvaFen.Session;

namespace ZenvaFen.Security.Errors
{
    public class MVCFailureHandlerAttribute : ExceptionFilterAttribute
    {
        private readonly ILogger<ServiceFailureHandlerAttribute> _logger;

        public MVCFailureHandlerAttribute(ILogger<ServiceFailureHandlerAttribute> logger)
        {
            _logger = logger;
        }

        public override async Task OnExceptionAsync(ExceptionContext context)
        {
            if (await HandleExceptionAsync(context, _logger))
                context.ExceptionHandled = true;
        }

        private static async Task<bool> HandleExceptionAsync(
            ExceptionContext context,
            ILogger<ServiceFailureHandlerAttribute> sysLogger)
        {
            Exception exception = context.Exception;
            // Only one level of wrapping is examined, so an AuthenticationFailure nested two
            // exceptions deep does not match and the method returns false.
            if (exception is AuthenticationFailure || (exception.InnerException != null && exception.InnerException is AuthenticationFailure))
            {
                await DependencyResolver.Resolve<IIdentityProvider>().DeauthenticateIdentity();
                SessionAccess.CurrentSession.Clear();
                context.Result = new RedirectResult("~/");
                return true;
            }
            return false;
        }
    }
}
