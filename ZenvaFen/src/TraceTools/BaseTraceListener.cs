/*
 * Base class for trace listeners that format each trace event through a layout string and hand the
 * text to a subclass's WriteOutLine. Each TraceEvent and TraceTransfer overload trims
 * logging-framework frames from the call stack, fills the layout tokens, and passes both the
 * formatted line and the trimmed stack. Plain Write and WriteLine output is dropped, so only
 * event-style calls such as Trace.TraceError reach a subclass.
 */
using System;
using System.Diagnostics;

namespace ZenvaFen.TraceTools
{
    public abstract class BaseTraceListener : TraceListener
    {
        private string _layout;
        /// <summary>
        /// Receives the formatted line and the trimmed stack. The stack argument is passed at every
        /// level, although only errors include it in the formatted text.
        /// </summary>
        protected abstract void WriteOutLine(string value, string stack = null);

        public BaseTraceListener(string layout)
        {
            _layout = layout;
        }

        private string ProcessMessage(DateTime date, string type, string message, string stack)
        {
            // Non-error levels drop the stack, but {stack} still becomes a single newline.
            if (type != "Error")
                stack = "";

            // Tokens are replaced in order, so the later date and stack replacements also act on
            // text already inserted from the message. {longdate} uses a 12-hour clock with an
            // AM/PM designator.
            return _layout.Replace("{level}", type)
                          .Replace("{message}", message)
                          .Replace("{shortdate}", date.ToString("yyyy-MM-dd"))
                          .Replace("{longdate}", date.ToString("yyyy-MM-dd hh:mm:ss tt"))
                          .Replace("{stack}", "\n" + stack);
        }

        /// <summary>
        /// Disabled, so Trace.Write and Trace.WriteLine calls produce no output from these
        /// listeners.
        /// </summary>
        public override void Write(string message)
        {
            // disable
        }

        public override void WriteLine(string message)
        {
            // disable
        }

        private string StripStack(string stack)
        {
            // Keeps the stack from the frame after the LoggerExtensions.LogError frame onward. A
            // match at position 0, or no following "   at" frame, leaves the stack unchanged.
            int index = stack.IndexOf("Microsoft.Extensions.Logging.LoggerExtensions.LogError");
            if (index > 0)
            {
                int nextIndex = stack.IndexOf("   at", index);
                if (nextIndex > 0)
                    return stack.Substring(nextIndex, stack.Length - nextIndex);
            }

            return stack;
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id)
        {
            var stack = StripStack(eventCache.Callstack);
            WriteOutLine(ProcessMessage(eventCache.DateTime, eventType.ToString(), $"Event {id} occurred", stack), stack);
        }


        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string format, params object[] args)
        {
            var stack = StripStack(eventCache.Callstack);
            WriteOutLine(ProcessMessage(eventCache.DateTime, eventType.ToString(), string.Format(format, args), stack), stack);
        }


        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            var stack = StripStack(eventCache.Callstack);
            WriteOutLine(ProcessMessage(eventCache.DateTime, eventType.ToString(), message, stack), stack);
        }


        public override void TraceTransfer(TraceEventCache eventCache, string source, int id, string message, Guid relatedActivityId)
        {
            var stack = StripStack(eventCache.Callstack);
            // Transfers are labelled "Related", so their stack is always blanked in the formatted
            // text.
            WriteOutLine(ProcessMessage(eventCache.DateTime, "Related", message, stack), stack);
        }
    }
}
