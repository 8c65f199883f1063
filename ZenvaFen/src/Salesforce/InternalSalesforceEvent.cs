/*
 * Models a Salesforce event record entirely as strings, including the start date, day count, fee,
 * per-session flags and remaining places, so whatever reads these values has to parse any number
 * or date itself.
 */
namespace ZenvaFen.Salesforce
{
    class InternalSalesforceEvent
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Type__c { get; set; }

        public string Description__c { get; set; }

        public string Start_Date__c { get; set; }

        public string How_Many_Days__c { get; set; }

        public string Attendee_Fee__c { get; set; }

        /// <summary>
        /// The _is_on__c fields are strings rather than booleans, unlike the matching session flags
        /// on InternalSalesforceAttendance.
        /// </summary>
        public string Concepts_is_on__c { get; set; }

        public string SO_is_on__c { get; set; }

        public string TTDev_is_on__c { get; set; }

        public string TTDev_2_is_on__c { get; set; }

        public string DO_is_on__c { get; set; }

        public string P1_is_on__c { get; set; }

        public string P2_is_on__c { get; set; }

        /// <summary>
        /// Remaining places are also strings, and this class enforces no count or limit on them.
        /// </summary>
        public string Concepts_Places_Remaining__c { get; set; }

        public string SO_Places_Remaining__c { get; set; }

        public string TTDev_Places_Remaining__c { get; set; }

        public string DO_Places_Remaining__c { get; set; }

        public string Primary_Remaining__c { get; set; }

        public string SFDC_Facility__c { get; set; }
    }
}
