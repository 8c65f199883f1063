using static SelteRia.Model.TDS_SystemFileDetails;

namespace SelteRia.Model
{
    /// <summary>
    /// Status and Version use nested types from the statically imported system file details, so
    /// both are tied to that class.
    /// </summary>
    public interface IStateful
    {
        /// <summary>
        /// Specifies the school.
        /// </summary>
        public int SchoolID { get; set; }


        /// <summary>
        /// Specifies the current state of the File.
        /// </summary>
        public Stateful.CurrentStatus Status { get; set; }


        /// <summary>
        /// Specifies the current version of the File.
        /// </summary>
        public FileVersion Version { get; set; }

        public string StatusMessage { get; set; }
    }
}
