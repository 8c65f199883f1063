/*
 * Groups several change sets, each a list of field changes.
 */
using System.Collections.Generic;

namespace SelteRia.Logging
{
    public class LogChangeSetCollection : List<LogChangeSet>
    {
    }
}
