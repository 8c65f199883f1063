/*
 * Options for the integration logger: LogLevel is the lowest level written, and Layout is the
 * template whose {level}, {message}, {shortdate}, {longdate} and {stack} tokens are filled for
 * each entry.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Configuration;




namespace ZenvaFen.Loggers
{
    public class IntegrationLoggerConfiguration
    {
        public LogLevel LogLevel { get; set; }
        public string Layout { get; set; }
        
        public IntegrationLoggerConfiguration()
        {
        }
    }
}
