/*
 * Represents a Salesforce contact record with string fields only. AccountId refers to the owning
 * account, names ending in __c are custom fields, and the rest are standard Contact fields.
 */
namespace ZenvaFen.Salesforce
{
    class InternalSalesforceContact
    {
        public string Id { get; set; }

        public string AccountId { get; set; }
        public string Email { get; set; }

        public string Email2__c { get; set; }

        public string Phone { get; set; }

        public string Salutation { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string Dietary_Needs__c { get; set; }

        public string Position_del__c { get; set; }

        public string TDS_Administrator__c { get; set; }

        public string Staffing__c { get; set; }

        public string Email_Invoice__c { get; set; }
    }
}
