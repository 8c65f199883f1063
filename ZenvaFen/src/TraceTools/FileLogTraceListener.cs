/*
 * Appends each formatted trace line to a file whose path is rebuilt from a pattern on every write,
 * so date tokens move output to a new file as the date changes. One static lock serializes writes
 * from all instances, and failures are swallowed.
 */
namespace ZenvaFen.TraceTools
{
    public class FileLogTraceListener : BaseTraceListener
    {
        private string _location;
        private string _fileName;

        public FileLogTraceListener(string fileName, string layout) : base(layout)
        {
            // {basedir} resolves to the folder that holds the executing assembly.
            _location = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location)!;
            _fileName = fileName;
        }

        private string GetFilePath()
        {
            var filenameDate = DateTime.Now;
            var filePath = _fileName.Replace("{shortdate}", filenameDate.ToString("yyyy-MM-dd"))
                                    .Replace("{longdate}", filenameDate.ToString("yyyy-MM-dd hh:mm:ss"))
                                    .Split("/");
            // Splitting on "/" and recombining uses the platform separator. For example,
            // "{basedir}/logs/{shortdate}.log" becomes the assembly folder, then logs, then the
            // dated file name. {basedir} is substituted after combining.
            return Path.Combine(filePath).Replace("{basedir}", _location);
        }

        private static object _loggerLock = new object();
        private StreamWriter EnsureFile()
        {
            var file = GetFilePath();
            string? dir = Path.GetDirectoryName(file);
            // Creates missing folders, so a pattern that introduces new dated folders works on the
            // first write.
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            return File.AppendText(file);
        }

        protected override void WriteOutLine(string value, string stack = null)
        {
            try
            {
                // Guarantees that each entry ends a line, without doubling an existing line
                // ending.
                if (!(value.EndsWith('\n') || value.EndsWith('\r')))
                    value += "\n";

                lock (_loggerLock)
                {
                    // The file is opened and closed for each entry, so no handle is held between
                    // writes.
                    using (var sw = EnsureFile())
                    {
                        sw.Write(value);
                        sw.Flush();
                    }
                }
            }
            catch (Exception)
            {
                // No where to log
            }
        }

    }
}
