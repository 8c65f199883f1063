namespace SelteRia.FileIO
{
    /// <summary>
    /// The untyped view of a DataContainer, so that containers of different element types can
    /// be cached side by side by the readers and writers
    /// </summary>
    public interface IDataContainer
    {
    }
}
