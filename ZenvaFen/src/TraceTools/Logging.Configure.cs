/*
 * Builds logging from configuration: the standard logging section first, then each trace entry
 * becomes a listener paired with a SourceSwitch and added to the builder.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Diagnostics;

namespace ZenvaFen.TraceTools
{
    public static partial class Logging
    {
        /// <summary>
        /// Applies the "Logging" section, then adds one trace listener per entry of the
        /// "CALLANIXTrace" section: {"types": [{"type": "console"|"file"|"integration",
        /// "fileName", "layout", "level"}]}. Unknown types are skipped.
        /// </summary>
        private static void Configure(ILoggingBuilder builder, IConfiguration configuration)
        {
            builder.AddConfiguration(configuration.GetSection("Logging"));

            // A missing section binds to null, which the loop treats as no entries.
            var traceConfig = configuration.GetSection("CALLANIXTrace").Get<CALLANIXTraceConfig>();
            foreach (var item in traceConfig?.types ?? Array.Empty<TraceConfig>())
            {
                var layout = item.layout ?? "{longdate} {level} {message}{stack}";
                // The type is matched case-insensitively, so "Console" picks the console listener;
                // a null type gives null and is skipped.
                TraceListener? listener = item.type?.ToLowerInvariant() switch
                {
                    "console" => new ConsoleTraceListener(layout),
                    "file" => new FileLogTraceListener(item.fileName ?? "{basedir}/logs/{shortdate}.log", layout),
                    "integration" => new IntegrationTraceListener(layout),
                    _ => null
                };

                // The switch takes the entry's type text as written, not lowercased.
                if (listener != null)
                    builder.AddTraceSource(new SourceSwitch(item.type!) { Level = item.level }, listener);
            }
        }
    }
}
