/*
 * Keeps a nonce, when it was generated, and a counter. NextNC raises the counter by one under a
 * lock on the instance and returns the new value, so the first call on a fresh instance returns 1.
 */
using System;

namespace ZenvaFen.Security
{
    [Serializable]
    public class AuthenticationDigestSet
    {
        public string Nonce { get; set; }
        public DateTime Generated { get; set; }
        public int LastNC { get; set; }
        public bool PreAuthenticated { get; set; }

        public int NextNC()
        {
            lock (this)
            {
                var nc = LastNC + 1;
                LastNC = nc;

                return nc;
            }
        }
    }
}
