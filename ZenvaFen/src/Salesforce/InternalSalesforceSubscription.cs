/*
 * Mirrors a Salesforce subscription record. Unlike the other Internal record types here, it is
 * public, so it can appear in public signatures. Each product has an expiry date, a base user
 * account count and an additional count, and all of them are strings.
 */
namespace ZenvaFen.Salesforce
{
    public class InternalSalesforceSubscription
    {
        public string Id { get; set; }

        public string School__c { get; set; }

        public string SMA_Expires__c { get; set; }

        public string Timetabling_License_Code__c { get; set; }

        public string Cloud_Add_Ons__c { get; set; }

        public string DO_Expires__c { get; set; }

        public string DO_User_Accounts__c { get; set; }

        public string Additional_DO_Accounts__c { get; set; }

        public string Staffing_Expires__c { get; set; }

        public string Staffing_User_Accounts__c { get; set; }

        public string Additional_Staffing_User_Accounts__c { get; set; }

        public string CM_Expires__c { get; set; }

        public string CM_User_Accounts__c { get; set; }

        public string Additional_CM_User_Accounts__c { get; set; }

        public string PM_Expires__c { get; set; }

        public string PM_User_Accounts__c { get; set; }

        public string Add_PM_Accs__c { get; set; }

        public string DR_Staff_Portal_Expires__c { get; set; }

        public string DR_Staff_Portal_User_Accounts__c { get; set; }

        public string Add_DO_DR_P_User_Accs__c { get; set; }

        /// <summary>
        /// The portal limit is a string as well, so a numeric limit has to be parsed before any
        /// comparison.
        /// </summary>
        public string Portal_Limit__c { get; set; }
    }
}
