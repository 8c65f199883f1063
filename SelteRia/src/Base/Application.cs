/*
 * Runs the shared start-up steps and supplies a TextWriter that sends its output to the debug
 * listeners. Startup first cleans publish settings in each school database through
 * SchoolData.RunEachDB, logging through the given logger. It then starts FileManager and sets its
 * locking mode.
 */
using SelteRia.Business;
using SelteRia.DataManagers;
using Microsoft.Extensions.Logging;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using SelteRia.Business;
using System.Diagnostics;

namespace SelteRia.Base
{
    /// <summary>
    /// Application centered code
    /// </summary>
    public class Application
    {
        public static async Task Startup(string appName, bool intensiveLockingEnabled = true, ILogger logger = null)
        {
            await SchoolData.RunEachDB(() => SystemIO.CleaupPublishSettings(), logger);

            FileManager.AppStartup(null);
            FileManager.IntensiveLockingEnabled = intensiveLockingEnabled;
        }
    }

    /// <summary>
    /// Debug text writer
    /// </summary>
    public class DebugTextWriter : TextWriter
    {
        /// <summary>
        /// Only the given slice of the buffer is written: count characters starting at index.
        /// </summary>
        public override void Write(char[] buffer, int index, int count)
        {
            Debug.Write(new string(buffer, index, count));
        }

        public override void Write(string value)
        {
            Debug.Write(value);
        }

        public override Encoding Encoding
        {
            get { return Encoding.Default; }
        }
    }
}
