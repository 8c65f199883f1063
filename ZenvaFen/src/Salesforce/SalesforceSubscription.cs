/*
 * Holds one subscription record: an Id, an SMAExpiry date, Licence and CloudApps text, and five
 * product groups (DO, ST, CM, PM, DR), each with an expiry date, an accounts count and an
 * add-accounts count, all nullable.
 */
using System;

namespace ZenvaFen.Salesforce
{
    public class SalesforceSubscription
    {
        public string Id { get; set; }
        public DateTime? SMAExpiry { get; set; }
        public string Licence { get; set; }
        public string CloudApps { get; set; }
        public DateTime? DOExpiry { get; set; }
        public int? DOAccounts { get; set; }
        public int? DOAddAccounts { get; set; }
        public DateTime? STExpiry { get; set; }
        public int? STAccounts { get; set; }
        public int? STAddAccounts { get; set; }
        public DateTime? CMExpiry { get; set; }
        public int? CMAccounts { get; set; }
        public int? CMAddAccounts { get; set; }
        public DateTime? PMExpiry { get; set; }
        public int? PMAccounts { get; set; }
        public int? PMAddAccounts { get; set; }
        public DateTime? DRExpiry { get; set; }
        public int? DRAccounts { get; set; }
        public int? DRAddAccounts { get; set; }
        /// <summary>
        /// SAAccounts stands alone, with no matching expiry or add-accounts property.
        /// </summary>
        public int? SAAccounts { get; set; }
    }
}
