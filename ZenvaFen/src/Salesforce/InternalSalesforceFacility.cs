/*
 * Holds a Salesforce facility record as strings: the standard Id and Name plus custom fields for
 * address parts, directions and main phone number.
 */
namespace ZenvaFen.Salesforce
{
    class InternalSalesforceFacility
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Facility_Address_1__c { get; set; }

        public string Facility_City__c { get; set; }

        public string Facility_State__c { get; set; }
        public string Facility_Country__c { get; set; }
        public string Facility_Postal_Code__c { get; set; }
        public string Directions_to_Facility__c { get; set; }

        public string Facility_Main_Phone_Number__c { get; set; }
    }
}
