/*
 * Severity levels from Fatal (the enum default, value 0) down to Trace, and a contract for logging
 * SIF and LISS errors with the database name, consumption id, message and stack.
 */
using System.Threading.Tasks;

namespace ZenvaFen.Dependency
{
    public enum ErrorSeverity
    {
        Fatal,
        Error,
        Warning,
        Information,
        Trace
    }

    public interface IIntegrationLogger
    {
        Task LogSIFError(string dbName, int consumptionId, string message, string stack, ErrorSeverity errorSeverity);
        Task LogLISSError(string dbName, int consumptionId, string message, string stack, ErrorSeverity errorSeverity);
    }
}
