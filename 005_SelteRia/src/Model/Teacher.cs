namespace SelteRia.Model
{
    /// <summary>
    /// Plain transfer shape for a teacher, flattened with person name fields and contact lists. It
    /// carries no serialisation attributes and no change tracking.
    /// </summary>
    public class Teacher
    {
        public int ID { get; set; }
        public int PersonID { get; set; }
        public string Code { get; set; }
        public string Title { get; set; }

        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string Gender { get; set; }

        public decimal ProposedLoad { get; set; }
        public decimal ActualLoad { get; set; }
        public decimal? CycleLimit { get; set; }
        public decimal? OverallLimit { get; set; }

        /// <summary>
        /// IsUser and UserID are separate fields, and nothing shown here keeps them consistent.
        /// </summary>
        public bool IsUser { get; set; }
        public int? UserID { get; set; }
        public int Order { get; set; }

        public System.Collections.Generic.IEnumerable<EmailAddress> Emails { get; set; }
        public System.Collections.Generic.IEnumerable<StreetAddress> Addresses { get; set; }
        public System.Collections.Generic.IEnumerable<PhoneNumber> Numbers { get; set; }
    }
}
