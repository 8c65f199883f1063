/*
 * ILogInfo reporting no log types, as an empty sequence.
 */
using System.Collections.Generic;

namespace ZenvaFen.Dependency
{
    public class DefaultLogInfo : ILogInfo
    {
        public IEnumerable<int> GetLogTypes() => [];
    }
}
