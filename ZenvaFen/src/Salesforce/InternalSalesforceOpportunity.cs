/*
 * Describes a Salesforce opportunity record that mixes standard fields such as StageName and
 * CloseDate with custom __c fields for extra participants, a fast track workshop and invoicing
 * details.
 */
using System;

namespace ZenvaFen.Salesforce
{
    class InternalSalesforceOpportunity
    {
        public string AccountId { get; set; }

        public string Type { get; set; }

        public string ForecastCategoryName { get; set; }
        
        public DateTime CloseDate { get; set; }
        
        public string Name { get; set; }

        public string Description { get; set; }

        public string StageName { get; set; }

        public string Contact__c { get; set; }

        public string X2nd_ParticipantName__c { get; set; }
        
        public string X3rd_Participant__c { get; set; }
        
        public string X4th_Participant__c { get; set; }

        /// <summary>
        /// DateTime is a non-nullable struct, so an unset preferred date or close date reads as
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime Fast_Track_Preferred_Date__c { get; set; }

        public string Fast_Track_Workshop__c { get; set; }

        public string Name_for_invoice__c { get; set; }

        public string Email_Address_for_Invoice_to__c { get; set; }

        public string Purchase_Order_Number__c { get; set; }
    }
}
