/*
 * Carries one teacher's organiser record as a serialisable contract: identity, names, contact and
 * address details, load and availability figures, limits and audit stamps. An object is filled
 * either property by property or from one stored-procedure result row. The mapping constructor is
 * the only logic. It copies the row's columns onto properties, renaming several on the way, and
 * relabels the three audit timestamps as UTC. OrganiserTimeframe is a separate small pairing of an
 * order number with a date.
 */
using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class OrganiserTeacher
    {
        /// <summary>
        /// JsonProperty makes Newtonsoft.Json read and write this member as "Id", while the
        /// DataContract serialiser keeps the member name "ID".
        /// </summary>
        [DataMember, JsonProperty("Id")] public int ID { get; set; }
        [DataMember] public int SchoolID { get; set; }
        [DataMember] public int CalendarID { get; set; }
        [DataMember] public int TeacherID { get; set; }
        [DataMember] public int PersonID { get; set; }
        [DataMember] public string Code { get; set; }
        [DataMember] public string Title { get; set; }
        [DataMember] public string FirstName { get; set; }
        [DataMember] public string LastName { get; set; }
        [DataMember] public string PreferredName { get; set; }
        [DataMember] public string MiddleName { get; set; }
        [DataMember] public string Email { get; set; }
        [DataMember] public string Phone { get; set; }
        [DataMember] public string Mobile { get; set; }
        [DataMember] public string FullName { get; set; }
        [DataMember] public string Gender { get; set; }
        [DataMember] public string Notes { get; set; }
        [DataMember] public string Address { get; set; }
        [DataMember] public string Suburb { get; set; }
        [DataMember] public string PostCode { get; set; }
        [DataMember] public string State { get; set; }
        [DataMember] public string Country { get; set; }
        [DataMember] public string OtherPhone { get; set; }
        /// <summary>
        /// Load figures are decimal so fractional loads survive, while the allotment and
        /// unavailability counts are whole numbers.
        /// </summary>
        [DataMember] public decimal ProposedLoad { get; set; }
        [DataMember] public int ProposedAllotment { get; set; }
        [DataMember] public int DaysUnavailable { get; set; }
        [DataMember] public int PeriodsUnavailable { get; set; }
        [DataMember] public decimal MaxYDLoad { get; set; }
        [DataMember] public decimal ActualLoad { get; set; }
        [DataMember] public decimal FinalLoad { get; set; }
        [DataMember] public bool PeriodsOff { get; set; }
        [DataMember] public int Priority { get; set; }
        [DataMember] public bool Eligible { get; set; }
        [DataMember] public bool ConsecutivePeriods { get; set; }
        [DataMember] public decimal Uncounted { get; set; }
        /// <summary>
        /// Both limits are nullable, so a row without a limit keeps null here rather than a zero
        /// that would read as a real limit.
        /// </summary>
        [DataMember] public decimal? CycleLimit { get; set; }
        [DataMember] public decimal? OverallLimit { get; set; }
        [DataMember] public int Order { get; set; }
        [DataMember] public DateTime CreatedOn { get; set; }
        [DataMember] public int CreatedBy { get; set; }
        [DataMember] public DateTime EditedOn { get; set; }
        [DataMember] public int EditedBy { get; set; }
        [DataMember] public int? RecycledBy { get; set; }
        [DataMember] public DateTime? RecycledOn { get; set; }
        [DataMember] public string SpareField1 { get; set; }
        [DataMember] public string SpareField2 { get; set; }
        [DataMember] public string SpareField3 { get; set; }
        [DataMember] public bool IsDeleted { get; set; }

        /// <summary>
        /// No property gets a default here, so strings stay null, numbers zero and dates
        /// DateTime.MinValue until a caller or serialiser sets them.
        /// </summary>
        public OrganiserTeacher()
        {
        }

        /// <summary>
        /// Every line reads from the row, so the row must not be null.
        /// </summary>
        public OrganiserTeacher(SelteRia.DBData.Primary.SPModels.DO_GetEmergencyTeacherDetailsResult doTeacherData)
        {
            ID = doTeacherData.Id;
            SchoolID = doTeacherData.SchoolID;
            CalendarID = doTeacherData.CalendarID;
            TeacherID = doTeacherData.TeacherID;
            PersonID = doTeacherData.PersonID;
            Title = doTeacherData.Title;
            FirstName = doTeacherData.FirstName;
            LastName = doTeacherData.LastName;
            // PreferredName is taken from the row's OtherNames column, not from a column of the
            // same name.
            PreferredName = doTeacherData.OtherNames;
            MiddleName = doTeacherData.MiddleName;
            Gender = doTeacherData.Gender;
            Code = doTeacherData.Code;
            Eligible = doTeacherData.Eligible;
            Priority = doTeacherData.Priority;
            Uncounted = doTeacherData.Uncounted;
            CycleLimit = doTeacherData.CycleLimit;
            OverallLimit = doTeacherData.OverallLimit;
            ProposedAllotment = doTeacherData.ProposedAllotment;
            ProposedLoad = doTeacherData.ProposedLoad;
            DaysUnavailable = doTeacherData.DaysUnavailable;
            PeriodsUnavailable = doTeacherData.PeriodsUnavailable;
            ConsecutivePeriods = doTeacherData.ConsecutivePeriods;
            MaxYDLoad = doTeacherData.MaxYDLoad;
            ActualLoad = doTeacherData.ActualLoad;
            FinalLoad = doTeacherData.FinalLoad;
            PeriodsOff = doTeacherData.PeriodsOff;
            Order = doTeacherData.Number;
            Notes = doTeacherData.Notes;
            Order = doTeacherData.Order;
            // Contact fields are renamed on the way in: PhoneNumber, MobileNumber, OtherNumber and
            // EmailAddress become Phone, Mobile, OtherPhone and Email.
            Phone = doTeacherData.PhoneNumber;
            Mobile = doTeacherData.MobileNumber;
            OtherPhone = doTeacherData.OtherNumber;
            Email = doTeacherData.EmailAddress;
            // Address holds only the row's Line1, and Suburb takes the row's City.
            Address = doTeacherData.Line1;
            Suburb = doTeacherData.City;
            PostCode = doTeacherData.Postcode;
            State = doTeacherData.State;

            SpareField1 = doTeacherData.SpareField1;
            SpareField2 = doTeacherData.SpareField2;
            SpareField3 = doTeacherData.SpareField3;
            // SpecifyKind relabels the value as UTC without shifting the clock, so a row value of
            // 09:30 stays 09:30 with Kind set to Utc.
            CreatedOn = DateTime.SpecifyKind(doTeacherData.CreatedOn, DateTimeKind.Utc);
            CreatedBy = doTeacherData.CreatedBy;
            EditedOn = DateTime.SpecifyKind(doTeacherData.EditedOn, DateTimeKind.Utc);
            EditedBy = doTeacherData.EditedBy;
            // A null recycle time stays null. Only a present value is relabelled as UTC, the same
            // way as the other two stamps.
            RecycledOn = doTeacherData.RecycledOn == null ? null : DateTime.SpecifyKind(doTeacherData.RecycledOn!.Value, DateTimeKind.Utc);
            RecycledBy = doTeacherData.RecycledBy;
        }
    }

    /// <summary>
    /// Pairs an order number with a date. Nothing here checks that orders are unique or that dates
    /// are in sequence.
    /// </summary>
    public class OrganiserTimeframe
    {
        public int Order { get; set; }
        public DateTime Date { get; set; }
    }
}
