namespace SelteRia.Definitions
{
    public static class Enumerators
    {
        /// <summary>
        /// What a table-wide permission check asks for (DataAccessSecurity.CheckTable).
        /// </summary>
        public enum TablePermission
        {
            Delete
        }
    }

    /// <summary>
    /// Tables whose rows a table-wide permission check covers (DataAccessSecurity.CheckTable).
    /// </summary>
    public enum TableName
    {
        Address,
        Number
    }
}
