namespace SelteRia.Model
{
    /// <summary>
    /// FileData holds the whole file content in memory as one byte array.
    /// </summary>
    public interface IFileDataContainer
    {
		public int ID { get; set; }
        /// <summary>
        /// Original file name.
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// User defined name.
        /// </summary>
        public string DisplayName { get; set; }
        public byte[] FileData { get; set; }
        public int FolderID { get; set; }

	}
}
