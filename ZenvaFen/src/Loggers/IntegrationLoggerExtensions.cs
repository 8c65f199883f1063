/*
 * Registers the integration logger provider with the logging builder and binds its options from
 * configuration, with an overload that layers code-supplied settings on top.
 */
using System;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Configuration;




namespace ZenvaFen.Loggers
{
    public static class IntegrationLoggerExtensions
    {
        public static ILoggingBuilder AddIntegrationLogger(
            this ILoggingBuilder builder)
        {           
            builder.AddConfiguration();
                   
            // TryAddEnumerable skips the registration if this provider is already added, so
            // calling either overload twice still gives one provider.
            builder.Services.TryAddEnumerable(
                ServiceDescriptor.Singleton<ILoggerProvider, IntegrationLoggerProvider>());


            // Binds the options from the Logging configuration entry named by the provider's
            // alias, IntegrationLogger.
            LoggerProviderOptions.RegisterProviderOptions
                <IntegrationLoggerConfiguration, IntegrationLoggerProvider>(builder.Services);


            return builder;
        }

        public static ILoggingBuilder AddIntegrationLogger(
            this ILoggingBuilder builder,
            Action<IntegrationLoggerConfiguration> configure)
        {            
            builder.AddIntegrationLogger();
            builder.Services.Configure(configure);

            return builder;
        }
    }
}
