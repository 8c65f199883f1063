/*
 * Holds one Salesforce account record as plain string properties named after Salesforce API
 * fields, where the __c suffix marks custom fields, along with nested contact and subscription
 * collections.
 */
using System.Collections.Generic;

namespace ZenvaFen.Salesforce
{
    class InternalSalesforceAccount
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Actual_Suburb_Town__c { get; set; }
        
        public string Actual_Address_State__c { get; set; }
        
        public string Actual_Country__c { get; set; }

        /// <summary>
        /// The expiry date is kept as a string here, unlike the nullable DateTime SMA_Expiry on
        /// SalesforceAccount.
        /// </summary>
        public string SMA_Expiry__c { get; set; }

        public string License__c { get; set; }

        public string Name_on_CD__c { get; set; }

        public string Username__c { get; set; }

        public string Password__c { get; set; }

        public string Version__c { get; set; }

        public ICollection<InternalSalesforceContact> Contacts { get; set; }

        public ICollection<InternalSalesforceSubscription> Subscriptions { get; set; }
    }
}
