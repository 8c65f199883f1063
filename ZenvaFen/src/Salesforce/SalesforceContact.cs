/*
 * Holds one contact record as settable properties: an Id, two email fields, phone, salutation and
 * name parts, dietary and role text, and three boolean flags that stay false until set.
 */
namespace ZenvaFen.Salesforce
{
    public class SalesforceContact
    {
        public string Id { get; set; }
        public string Email { get; set; }
        public string Email2 { get; set; }
        public string Phone { get; set; }
        public string Salutation { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Dietary { get; set; }
        public string Role { get; set; }
        public bool EmailInvoice { get; set; }
        public bool TDS_Administrator { get; set; }
        public bool TDS_Staffing { get; set; }
    }
}
