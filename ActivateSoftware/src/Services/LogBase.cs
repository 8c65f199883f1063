using System.IO;

namespace ActiveSoftware.Services
{
    /// <summary>
    /// Log handed to the windows through dependency injection; App registers one over
    /// %TEMP%\log.txt.
    /// </summary>
    public interface ILogBase
    {
    }

    public class LogBase : ILogBase
    {
        private readonly FileInfo _file;

        public LogBase(FileInfo file)
        {
            _file = file;
        }
    }
}
