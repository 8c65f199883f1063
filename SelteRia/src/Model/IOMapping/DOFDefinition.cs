namespace SelteRia.Model.IOMapping
{
    /// <summary>
    /// Same shape as DOFLinkedFile, kept as its own type.
    /// </summary>
    public class DOFDefinition : DOFLinkedFile
    {
        public DOFDefinition() : base()
        {

        }
    }
}
