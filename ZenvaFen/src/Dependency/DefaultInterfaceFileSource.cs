/*
 * The build directory is an empty string, both file lists are empty, and Load returns a new empty
 * MemoryStream for any name.
 */
using System.Collections.Generic;
using System.IO;

namespace ZenvaFen.Dependency
{
    public class DefaultInterfaceFileSource : IInterfaceFileSource
    {
        public string BuildDirectory => string.Empty;

        public IEnumerable<string> GetManifest() => new string[]{};

        public IEnumerable<string> GetMiscFiles() => new string[]{};

        public Stream Load(string fileName)
        {
            return new MemoryStream();
        }
    }
}
