/*
 * Wraps an Archive_TD entity as a serializable model that extends TDF with archive fields, and
 * builds a display label for the archive's group. The internal constructor copies the stored
 * fields from the entity and passes the entity's linked TDF to the base class. It then looks up
 * GroupName through its own database context and keeps the entity. TDArchiveData later pushes the
 * model's values back into that same entity instance. RefreshIds copies the entity's ID into the
 * model, and HasData tells whether an entity is held.
 */
using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using System.Runtime.Serialization;
namespace SelteRia.Model.TDArchive
{

    [DataContract]
    public class TDArchive : TDF
    {
        /// <summary>
        /// Entity backing this model. It is null after the public constructor until TDArchiveData
        /// is first read, and the internal constructor sets it to the entity it was built from.
        /// </summary>
        private Archive_TD tdArchive = null;

        /// <summary>
        /// Creates the entity on first read, and on every read overwrites its fields from the
        /// model's properties. The same instance is returned each time, so a context tracking it
        /// sees the edits. GroupName is not written, because it is only derived in the constructor.
        /// </summary>
        internal Archive_TD TDArchiveData
        {
            get
            {
                if (this.tdArchive == null)
                { this.tdArchive = new Archive_TD(); }
                this.tdArchive.ID = this.ID;
                this.tdArchive.SchoolID = this.SchoolID;
                this.tdArchive.StartDate = this.StartDate;
                this.tdArchive.Comments = this.Comments;
                this.tdArchive.StudentSparefield1 = this.StudentSparefield1;
                this.tdArchive.StudentSparefield2 = this.StudentSparefield2;
                this.tdArchive.StudentSparefield3 = this.StudentSparefield3;
                this.tdArchive.TeacherSparefield1 = this.TeacherSparefield1;
                this.tdArchive.TeacherSparefield2 = this.TeacherSparefield2;
                this.tdArchive.TeacherSparefield3 = this.TeacherSparefield3;
                this.tdArchive.LISSStartDate = this.LISSStartDate;
                this.tdArchive.LISSEndDate = this.LISSEndDate;
                this.tdArchive.TDFID = this.TDFID;
                this.tdArchive.ArchiveGroupID = this.ArchiveGroupID;
                return this.tdArchive;
            }
        }

        /// <summary>
        /// True once an entity is held, either from the internal constructor or from a first read
        /// of TDArchiveData.
        /// </summary>
        internal bool HasData { get { return this.tdArchive != null; } }

        /// <summary>
        /// Json.NET writes this as Id. Under the class's DataContract, only members marked
        /// DataMember or JsonProperty are serialized.
        /// </summary>
        [DataMember]
        [Newtonsoft.Json.JsonProperty("Id")]
        public override int ID { get; set; }
        [DataMember]
        public override int SchoolID { get; set; }
        [DataMember]
        public int TDFID { get; set; }
        [DataMember]
        public int ArchiveGroupID { get; set; }
        /// <summary>
        /// Filled by the internal constructor and never stored on the entity. It is empty when
        /// ArchiveGroupID is not positive.
        /// </summary>
        [DataMember]
        public string GroupName { get; set; }

        [DataMember]
        public DateTime StartDate { get; set; }
        [DataMember]
        public string Comments { get; set; }
        [DataMember]
        public string StudentSparefield1 { get; set; }
        [DataMember]
        public string StudentSparefield2 { get; set; }
        [DataMember]
        public string StudentSparefield3 { get; set; }
        [DataMember]
        public string TeacherSparefield1 { get; set; }
        [DataMember]
        public string TeacherSparefield2 { get; set; }
        [DataMember]
        public string TeacherSparefield3 { get; set; }

        [DataMember]
        public DateTime? LISSStartDate { get; set; }

        [DataMember]
        public DateTime? LISSEndDate { get; set; }

        public TDArchive() : base() { }
        internal TDArchive(Archive_TD tdArchive) : base(tdArchive.TDF)
        {
            this.ID = tdArchive.ID;
            this.SchoolID = tdArchive.SchoolID;
            this.StartDate = tdArchive.StartDate;
            this.Comments = tdArchive.Comments;
            this.StudentSparefield1 = tdArchive.StudentSparefield1;
            this.StudentSparefield2 = tdArchive.StudentSparefield2;
            this.StudentSparefield3 = tdArchive.StudentSparefield3;
            this.TeacherSparefield1 = tdArchive.TeacherSparefield1;
            this.TeacherSparefield2 = tdArchive.TeacherSparefield2;
            this.TeacherSparefield3 = tdArchive.TeacherSparefield3;
            this.LISSStartDate = tdArchive.LISSStartDate;
            this.LISSEndDate = tdArchive.LISSEndDate;
            this.TDFID = tdArchive.TDFID;
            this.ArchiveGroupID = tdArchive.ArchiveGroupID;
            // Only a positive ArchiveGroupID triggers the lookup; zero or a negative value leaves
            // GroupName empty.
            if (tdArchive.ArchiveGroupID > 0)
            {
                // A separate context is opened just for this query and disposed before the
                // constructor returns.
                using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
                {
                    // Eager-loads Campus and TermDates with their Ranges, so the label can be
                    // built from the loaded graph without further queries.
                    var d = (from a in context.ArchiveGroups.Include(a => a.Campus).Include(a => a.TermDates).ThenInclude(a => a.Ranges) where a.ID == tdArchive.ArchiveGroupID select a).FirstOrDefault();
                    // Without a campus or term dates, the group's own Name is used as the label.
                    if (d.Campus != null && d.TermDates != null)
                    {
                        // The label's span runs from the earliest range start to the latest range
                        // end.
                        var sd = d.TermDates.Ranges.Select(a => a.StartDate).Min();
                        var ed = d.TermDates.Ranges.Select(a => a.EndDate).Max();

                        // When both ends fall in one calendar year, the label uses TermDates.Year
                        // rather than the ranges' year. When they span years it shows both, e.g. a
                        // first start in year Y and a last end in Y+1 give "<campus> - Y/Y+1".
                        if (sd.Year == ed.Year)
                            this.GroupName = $"{d.Campus.Name} - {d.TermDates.Year}";
                        else
                            this.GroupName = $"{d.Campus.Name} - {sd.Year}/{ed.Year}";
                    }
                    else { this.GroupName = d.Name; }
                }
            }
            else
            {
                this.GroupName = string.Empty;
            }
            // Kept so TDArchiveData updates this same entity rather than creating a new one.
            this.tdArchive = tdArchive;
        }

        /// <summary>
        /// Copies the held entity's ID into the model, so a key later assigned to the entity shows
        /// up here. An entity must already be held, from the internal constructor or a read of
        /// TDArchiveData.
        /// </summary>
        internal virtual void RefreshIds()
        {
            this.ID = this.tdArchive.ID;
        }
    }
}
