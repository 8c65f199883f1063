using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary
{
    /// <summary>
    /// Primary data context for TDS application
    /// </summary>
    public partial class TDSContext : DbContext
    {
        /// <summary>
        /// Connection types available for database operations
        /// </summary>
        public enum ConnectionType
        {
            /// <summary>
            /// Primary is 0, the default value. Members are numbered by position, so reordering or
            /// inserting one changes later values.
            /// </summary>
            Primary,
            Authentication,
            Writable,
            Messaging,
            Secondary,
            Archive,
            Primary_ReadOnly,
            Read,
            Daily,
            Background
        }
    }
}
