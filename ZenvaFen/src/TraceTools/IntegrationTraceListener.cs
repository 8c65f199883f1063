/*
 * Forwards trace lines that name a SIF or LISS provider to the IIntegrationLogger resolved from
 * DependencyResolver. It extracts the database name, numeric ID, severity and message text from
 * the formatted line. Lines naming neither provider are ignored, and a line naming both is sent to
 * both loggers.
 */
using System.Text.RegularExpressions;
using ZenvaFen.Dependency;

namespace ZenvaFen.TraceTools
{
    public class IntegrationTraceListener : BaseTraceListener
    {
        IIntegrationLogger _logWriter;

        /// <summary>
        /// Matches text such as "SIF Provider: (name) 42", capturing the name and the digits.
        /// </summary>
        Regex _sifIdRegex = new Regex("SIF Provider\\: \\((.+?)\\) ([\\d]+)");
        Regex _lissIdRegex = new Regex("LISS Provider\\: \\((.+?)\\) ([\\d]+)");

        /// <summary>
        /// The severity is the first parenthesised run of letters anywhere in the line.
        /// </summary>
        Regex _severityRegex = new Regex("\\(([A-Za-z]+)\\)");
        Regex _messageRegex = new Regex("Message\\: (.+)");

        public IntegrationTraceListener(string layout) : base(layout)
        {
            _logWriter = DependencyResolver.Resolve<IIntegrationLogger>();
        }

        protected override void WriteOutLine(string value, string stack = null)
        {
            try
            {
                var match = _sifIdRegex.Match(value);
                if (match.Success)
                    ParseMessage(match.Groups[1].Value, match.Groups[2].Value, value, stack, _logWriter.LogSIFError);

                match = _lissIdRegex.Match(value);
                if (match.Success)
                    ParseMessage(match.Groups[1].Value, match.Groups[2].Value, value, stack, _logWriter.LogLISSError);
            }
            catch (Exception)
            {
                // No one to catch exception
            }
        }

        void ParseMessage(string database, string id, string value, string stack, Func<string, int, string, string, ErrorSeverity, Task> action)
        {
            var severity = ErrorSeverity.Error;
            var severityMatch = _severityRegex.Match(value);
            if (severityMatch.Success)
                severity = (ErrorSeverity)Enum.Parse(typeof(ErrorSeverity), severityMatch.Groups[1].Value);

            // The message text runs from "Message: " to the end of that line, since "." does not
            // match a newline. Without that marker, the whole formatted line is sent.
            var messageMatch = _messageRegex.Match(value);
            action.Invoke(database, int.Parse(id), messageMatch.Success ? messageMatch.Groups[1].Value : value, stack, severity);
        }

    }
}
