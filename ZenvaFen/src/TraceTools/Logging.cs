/*
 * Sets up trace logging for the service collection and keeps a static ILoggerFactory that
 * GetLogger uses. AddCALLANIXTraceLogging must run before any GetLogger call.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace ZenvaFen.TraceTools
{
    public static partial class Logging
    {
        private static readonly Dictionary<Type, ILogger> _loggers = new Dictionary<Type, ILogger>();

        private static ILoggerFactory? _factory;

        public static IServiceCollection AddCALLANIXTraceLogging(this IServiceCollection services, IConfiguration? configuration)
        {
            // Without a configuration, appsettings.json is required, because AddJsonFile without
            // the optional flag throws when the file is missing. Environment variables override
            // the file's values.
            configuration = configuration ?? new ConfigurationBuilder()
                    .AddJsonFile("appsettings.json")
                    .AddEnvironmentVariables().Build();


            services.AddLogging(builder => Configure(builder, configuration));

            // Builds a separate service provider at registration time just to capture the logger
            // factory, so the factory reflects only the registrations made so far.
            _factory = services.BuildServiceProvider().GetService<ILoggerFactory>();

            return services;
        }

        public static ILogger GetLogger<T>()
        {
            return _factory!.CreateLogger<T>();
        }

        /// <summary>
        /// Binding shape for trace settings: an array under types, each entry holding a type
        /// string, a file name pattern, a layout and a SourceLevels value.
        /// </summary>
        private class CALLANIXTraceConfig
        {
            public TraceConfig[] types { get; set; } = default!;
        }

        private class TraceConfig
        {
            public string type { get; set; } = default!;
            public string fileName { get; set; } = default!;
            public string layout { get; set; } = default!;
            public SourceLevels level { get; set; } = default!;
        }
    }
}
