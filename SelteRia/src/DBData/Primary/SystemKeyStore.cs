namespace SelteRia.DBData.Primary
{
    /// <summary>
    /// The system key store over a primary database. Initialise builds one on the new database's
    /// context while it seeds the authentication client keys; it is called only through its
    /// constructor.
    /// </summary>
    public class SystemKeyStore
    {
        private readonly TDSContext _context;

        public SystemKeyStore(TDSContext context)
        {
            _context = context;
        }
    }
}
