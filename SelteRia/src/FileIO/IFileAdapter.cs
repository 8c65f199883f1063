namespace SelteRia.FileIO
{
    /// <summary>
    /// Each generic method is resolved per record type U, so one adapter can serve several record
    /// types.
    /// </summary>
    public interface IFileAdapter
    {
        void ClearDataSource<U>();

        DataContainer<U> ReadSourceData<U>();

        bool WriteSourceData<U>(DataContainer<U> writeData);
    
        bool WriteSingleSourceData<U>(U writeData); //Write a single record

        /// <summary>
        /// The write methods stage data, and this call commits the file data.
        /// </summary>
        bool UpdateSource(); //Commit the file data
    }
}
