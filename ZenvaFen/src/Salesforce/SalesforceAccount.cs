/*
 * A public, typed form of an account: licence count and SMA expiry are nullable int and DateTime
 * so missing values stay null, and a DisplayName field is added.
 */
using System;
using System.Collections.Generic;
namespace ZenvaFen.Salesforce
{
    public class SalesforceAccount
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string Suburb { get; set; }

        public string State { get; set; }

        public string Country { get; set; }

        public string Licence { get; set; }

        public string NameOnCD { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Version { get; set; }

        public int? LicenceCount { get; set; }

        public DateTime? SMA_Expiry { get; set; }

        public ICollection<SalesforceContact> Contacts { get; set; }

        public ICollection<SalesforceSubscription> Subscriptions { get; set; }
    }
}
