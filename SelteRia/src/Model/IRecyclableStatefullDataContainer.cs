namespace SelteRia.Model
{
    /// <summary>
    /// A data file record that can be recycled and carries a processing status.
    /// </summary>
    public interface IRecyclableStatefullDataContainer : IRecyclable, IStateful
    {
    }
}
