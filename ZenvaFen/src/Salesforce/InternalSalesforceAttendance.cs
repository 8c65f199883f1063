/*
 * Carries an attendance record that links a contact, a special event and an account through string
 * references, with a boolean flag for each session option and free-text invoicing details, all
 * under Salesforce custom field names.
 */
namespace ZenvaFen.Salesforce
{
    class InternalSalesforceAttendance
    {
        public string Contact__c { get; set; }

        public string Special_Event__c { get; set; }

        public string Account__c { get; set; }

        public string AccountID__c { get; set; }

        public bool Concepts__c { get; set; }

        public bool Student_Options__c { get; set; }

        public bool Timetable_Dev__c { get; set; }


        public bool Daily_Org__c { get; set; }

        public bool Primary__c { get; set; }


        public string Name_on_invoice__c { get; set; }

        public string Email_invoice_to__c { get; set; }

        public string Purchase_Order__c { get; set; }

        public string Notes__c { get; set; }
    }
}
