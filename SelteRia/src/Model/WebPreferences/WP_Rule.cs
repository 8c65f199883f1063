/*
 * Wraps one rule record for serialization, together with three lists of links to related rows. The
 * record constructor copies the rule's scalar fields and marks its dates as UTC. It turns each
 * child, parent and group row into a WP_RuleLink and keeps the record. The Data getter writes the
 * scalar fields back onto the kept record, or onto a new one. The link lists are not written back
 * through Data, and ID returns only through RefreshIDs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.WebPreferences
{
    [DataContract]
    public class WP_Rule
    {
        /// <summary>
        /// True once a record is attached by the record constructor or created by the first read of
        /// Data.
        /// </summary>
        public bool HasData => data != null;

        #region Properties

        [DataMember]
        public Int64 ID { get; protected internal set; }

        [DataMember]
        public Int32 FileID { get; protected internal set; }

        /// <summary>
        /// Stored and copied as a plain integer with no enum or range check on either side.
        /// </summary>
        [DataMember]
        public Int32 Type { get; set; }

        [DataMember]
        public String Name { get; set; }

        [DataMember]
        public String Description { get; set; }

        [DataMember]
        public String Logic { get; set; }

        [DataMember]
        public Boolean Bidirectional { get; set; }

        [DataMember]
        public Boolean ExcludeReserves { get; set; }

        [DataMember]
        public Boolean IncludeCompleted { get; set; }

        /// <summary>
        /// Minimum and Maximum are copied as given; nothing here checks that Minimum is less than
        /// or equal to Maximum.
        /// </summary>
        [DataMember]
        public Int32 Minimum { get; set; }

        [DataMember]
        public Int32 Maximum { get; set; }

        [DataMember]
        public DateTime CreatedOn { get; protected internal set; }

        [DataMember]
        public Int32 CreatedBy { get; protected internal set; }

        [DataMember]
        public DateTime EditedOn { get; protected internal set; }
      
        [DataMember]
        public Int32 EditedBy { get; protected internal set; }

        [DataMember]
        public DateTime? RecycledOn { get; protected internal set; }

        [DataMember]
        public Int32? RecycledBy { get; protected internal set; }
        
        /// <summary>
        /// The three link lists share one shape; which list a link is in shows whether it came from
        /// a child, parent or group row.
        /// </summary>
        [DataMember]
        public List<WP_RuleLink> Children { get; protected internal set; }

        [DataMember]
        public List<WP_RuleLink> Parents { get; protected internal set; }

        [DataMember]
        public List<WP_RuleLink> Groups { get; protected internal set; }

        #endregion  

        #region Underlying Database Record

        private DBData.Primary.Model.WP_Rule data;

        /// <summary>
        /// Copies every scalar field except ID onto the record each time it is read; changes to
        /// Children, Parents and Groups are not carried over.
        /// </summary>
        internal DBData.Primary.Model.WP_Rule Data
        {
            get
            {
                if (data == null)
                {
                    data = new DBData.Primary.Model.WP_Rule();
                }
                data.WP_FileID = FileID;
                data.Type = Type;
                data.Name = Name;
                data.Description = Description;
                data.Logic = Logic;
                data.Bidirectional = Bidirectional;
                data.ExcludeReserves = ExcludeReserves;
                data.IncludeCompleted = IncludeCompleted;
                data.Minimum = Minimum;
                data.Maximum = Maximum;
                data.CreatedOn = CreatedOn;
                data.CreatedBy = CreatedBy;
                data.EditedOn = EditedOn;
                data.EditedBy=EditedBy;
                data.RecycledOn = RecycledOn;
                data.RecycledBy= RecycledBy;
                return data;
            }
        }
        #endregion

        #region Methods

        public WP_Rule()
        {
            // Empty lists let the record constructor and callers add links without null checks.
            Children = new List<WP_RuleLink>();
            Parents = new List<WP_RuleLink>();
            Groups = new List<WP_RuleLink>();
        }


        /// <summary>
        /// Chains to the parameterless constructor so the three lists exist before the loops add to
        /// them.
        /// </summary>
        public WP_Rule(DBData.Primary.Model.WP_Rule data, IEnumerable<WP_RuleChild> children, IEnumerable<WP_RuleParent> parents, IEnumerable<WP_RuleGroup> groups) : this()
        {
            ID = data.ID;
            FileID = data.WP_FileID;
            Type = data.Type;
            Name = data.Name;
            Description = data.Description; 
            Logic = data.Logic;
            Bidirectional = data.Bidirectional;
            ExcludeReserves = data.ExcludeReserves;
            IncludeCompleted = data.IncludeCompleted;
            Minimum = data.Minimum; 
            Maximum = data.Maximum;
            CreatedOn = DateTime.SpecifyKind(data.CreatedOn, DateTimeKind.Utc);
            CreatedBy = data.CreatedBy;
            EditedOn = DateTime.SpecifyKind(data.EditedOn, DateTimeKind.Utc);
            EditedBy = data.EditedBy;
            RecycledOn = data.RecycledOn != null ? DateTime.SpecifyKind(data.RecycledOn.Value, DateTimeKind.Utc) : null;
            RecycledBy = data.RecycledBy;

            // A null sequence leaves its list empty; each row present becomes one link, in the
            // order the sequence yields it.
            if (children != null)
            {
                foreach (var child in children)
                {
                    Children.Add(new WP_RuleLink(child));
                }
            }

            if (parents != null)
            {
                foreach (var parent in parents)
                {
                    Parents.Add(new WP_RuleLink(parent));
                }
            }

            if (groups != null)
            {
                foreach (var group in groups)
                {
                    Groups.Add(new WP_RuleLink(group));
                }
            }

            this.data = data;
        }

        /// <summary>
        /// Chains to the full constructor with the record's own child, parent and group
        /// collections.
        /// </summary>
        public WP_Rule(DBData.Primary.Model.WP_Rule data) : this(data, data.WP_RuleChildren, data.WP_RuleParents, data.WP_RuleGroups)
        {
        }

        #endregion

        #region Data Methods

        /// <summary>
        /// Refresh all fields that could possibly be changed in the database using value generated by triggers.
        /// </summary>
        public void RefreshIDs()
        {
            // Needs data to be set, by the record constructor or a read of Data; otherwise it
            // throws.
            this.ID = data.ID;
        }

        #endregion
    }

    /// <summary>
    /// Flattens three kinds of link rows into one shape: the row's own ID, the ID of the item it
    /// points to, a subgrid and an optional score.
    /// </summary>
    public class WP_RuleLink
    {
        [DataMember]
        public Int64 LinkID { get; set; }

        /// <summary>
        /// Holds a subject ID for child and parent links but a group ID for group links, so its
        /// meaning depends on which list holds the link.
        /// </summary>
        [DataMember]
        public Int64 ItemID { get; set; }

        [DataMember]
        public Int32 Subgrid { get; set; }

        [DataMember]
        public Int32? Score { get; set; }

        /// <summary>
        /// Score starts at 0 here, while parent and group links set it to null, so a default link
        /// and a loaded one without a score can differ.
        /// </summary>
        public WP_RuleLink()
        {
            LinkID = 0;
            ItemID = 0;
            Score = 0;
        }

        /// <summary>
        /// Only child rows supply a score; it is copied as is, null included.
        /// </summary>
        public WP_RuleLink(WP_RuleChild link)
        {
            LinkID = link.ID;
            ItemID = link.WP_SubjectID;
            Subgrid = link.Subgrid;
            Score = link.Score;
        }

        public WP_RuleLink(WP_RuleParent link)
        {
            LinkID = link.ID;
            ItemID = link.WP_SubjectID;
            Subgrid = link.Subgrid;
            Score = null;
        }

        /// <summary>
        /// Group rows have no subgrid or score here, so Subgrid is fixed at 0 and Score at null.
        /// </summary>
        public WP_RuleLink(WP_RuleGroup link)
        {
            LinkID = link.ID;
            ItemID = link.WP_GroupID;
            Subgrid = 0;
            Score = null;
        }
    }
}
