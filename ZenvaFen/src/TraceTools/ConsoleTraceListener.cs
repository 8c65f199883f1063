/*
 * Writes each formatted trace line to the console as it is, adding no newline of its own, and
 * swallows any console exception so tracing cannot fail the caller.
 */
namespace ZenvaFen.TraceTools
{
    public class ConsoleTraceListener : BaseTraceListener
    {
        public ConsoleTraceListener(string layout) : base(layout)
        {
        }

        protected override void WriteOutLine(string value, string stack = null)
        {
            try
            {
                System.Console.Write(value);
            }
            catch (Exception)
            {
                // No one to catch exception
            }
        }
    }
}
