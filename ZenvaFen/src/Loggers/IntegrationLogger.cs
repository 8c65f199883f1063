/*
 * An ILogger that formats each enabled entry through the configured layout. When the raw text
 * names a SIF or LISS provider with a numeric id, it hands the formatted message to the matching
 * method of the writer resolved at construction. Configuration is fetched through the provider's
 * delegate on each call, so level and layout changes apply at once. Entries that match neither
 * provider pattern are formatted but not written, and any exception while logging is swallowed.
 */
using Microsoft.Extensions.Logging;
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ZenvaFen.Dependency;

namespace ZenvaFen.Loggers
{
    public class IntegrationLogger : ILogger
    {
        private readonly string _name;
        private readonly Func<IntegrationLoggerConfiguration> _getCurrentConfig;

        private IIntegrationLogger _logWriter;


        //process message
        private Regex _sifIdRegex = new Regex(@"SIF Provider\: \((.+?)\) ([\d]+)");
        /// <summary>
        /// Matches text such as "LISS Provider: (Main) 42", capturing Main as the database and 42
        /// as the id; the SIF pattern above has the same shape.
        /// </summary>
        private Regex _lissIdRegex = new Regex(@"LISS Provider\: \((.+?)\) ([\d]+)");
        private Regex _severityRegex = new Regex(@"\(([A-Za-z]+)\)");
        /// <summary>
        /// Takes the rest of the line after "Message: ". Since '.' stops at a line break, text on
        /// later lines, such as a stack added by the layout, is left out.
        /// </summary>
        private Regex _messageRegex = new Regex(@"Message\: (.+)");

        public IntegrationLogger(string name, Func<IntegrationLoggerConfiguration> getCurrentConfig)
        {
            (_name, _getCurrentConfig) = (name, getCurrentConfig);
            _logWriter = DependencyResolver.Resolve<IIntegrationLogger>();
        }
        
        public IDisposable BeginScope<TState>(TState state) => null;

        public bool IsEnabled(LogLevel logLevel) => logLevel >= _getCurrentConfig().LogLevel;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
                return;

            try
            {
                //get value
                string value = formatter(state, exception) ?? "";

                //process message
                string message = ProcessMessage(DateTime.Now, Enum.GetName(typeof(LogLevel), logLevel), value, exception?.StackTrace ?? "");
                    

                //sif messages
                Match m = _sifIdRegex.Match(value);
                // Both patterns are tested, so text naming both providers is written twice.
                if (m.Success)
                    ParseMessage(m.Groups[1].Value, m.Groups[2].Value, message, exception?.StackTrace, logLevel, _logWriter.LogSIFError);                

                //liss messages
                m = _lissIdRegex.Match(value);
                if (m.Success)
                    ParseMessage(m.Groups[1].Value, m.Groups[2].Value, message, exception?.StackTrace, logLevel, _logWriter.LogLISSError);                

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Applies the Message pattern to the formatted text, and falls back to the whole formatted
        /// text when it has no "Message: " part.
        /// </summary>
        private void ParseMessage(string database, string id, string value, string stack, LogLevel logLevel, 
            Func<string,int, string, string, ErrorSeverity, Task> action)
        {
            Match m = _messageRegex.Match(value);
            action(database, int.Parse(id), m.Success ? m.Groups[1].Value : value, stack, ConvertServerity(logLevel));
        }
                

        /// <summary>
        /// Debug, Information and None all map to Information.
        /// </summary>
        private ErrorSeverity ConvertServerity(LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Trace: 
                    return ErrorSeverity.Trace;
                case LogLevel.Warning:
                    return ErrorSeverity.Warning;
                case LogLevel.Error:
                    return ErrorSeverity.Error;
                case LogLevel.Critical:
                    return ErrorSeverity.Fatal;
                default:
                    return ErrorSeverity.Information;
            }
        }

        /// <summary>
        /// Only Warning and Error keep the stack, so Critical entries are written without it. With
        /// the layout "{level}: {message}{stack}" and an Error "boom", the result is "Error: boom",
        /// then a newline and the stack; the newline is added even when the stack is empty. A
        /// missing configuration or layout returns the message unchanged.
        /// </summary>
        private string ProcessMessage( DateTime date, string type, string message, string stack  )
        {
            // remove stack for non-error messages
            if (type != "Warning" && type != "Error")
                 stack = "";

            //get the config, so we can process the messages on the fly
            IntegrationLoggerConfiguration config = _getCurrentConfig();

            //return the processed message
            return config?.Layout?.Replace("{level}", type)
                                .Replace("{message}", message)
                                .Replace("{shortdate}", date.ToString("yyyy-MM-dd"))
                                .Replace("{longdate}", date.ToString("yyyy-MM-dd HH:mm:ss"))
                                .Replace("{stack}", "\n" + stack) ?? message;        
        }
        
    }
}
