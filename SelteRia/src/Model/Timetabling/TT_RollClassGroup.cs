/*
 * Models a roll class group for timetabling: its block, load, period counts, colour, audit fields
 * and two child lists, allocations and unavailable slots. The loading constructor copies a stored
 * entity, turns each child row into its model type and picks up the ID of one linked multi roll
 * class group. The Data property writes the group's own fields back onto the held entity, but not
 * the child lists or that link. RefreshIds re-reads this group's ID from the entity and then calls
 * RefreshIds on every allocation and unavailable entry in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelteRia.Model.Timetabling
{
    [System.Runtime.Serialization.DataContract]
    public class TT_RollClassGroup
    {
        private DBData.Primary.Model.TT_RollClassGroup data;
        internal DBData.Primary.Model.TT_RollClassGroup Data
        {
            get
            {
                // The entity is created on first read and reused afterwards; Allocations,
                // Unavailables and MRCGId are not carried onto it.
                if (data == null) data = new DBData.Primary.Model.TT_RollClassGroup();

                data.TT_FileID = FileID;
                data.TT_RollClassID = RollClassID;
                data.Block = Block;
                data.Load = Load;
                data.Periods = Periods;
                data.Doubles = Doubles;
                data.Triples = Triples;
                data.Quadruples = Quadruples;
                data.ColourCode = ColourCode;
                data.Key = Key;
                data.CreatedOn = CreatedOn;
                data.CreatedBy = CreatedBy;
                data.EditedOn = EditedOn;
                data.EditedBy = EditedBy;
                data.RecycledOn = RecycledOn;
                data.RecycledBy = RecycledBy;
                return data;
            }
        }

        public bool HasData => data != null;

        [System.Runtime.Serialization.DataMember]
        public long ID { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public int FileID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public long RollClassID { get; set; }

        [System.Runtime.Serialization.DataMember]
        public string Block { get; set; }

        [System.Runtime.Serialization.DataMember]
        public decimal Load { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int Periods { get; set; }
        
        [System.Runtime.Serialization.DataMember]
        public int Doubles { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int Triples { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int Quadruples { get; set; }

        [System.Runtime.Serialization.DataMember]
        public int ColourCode { get; set; }

        public Guid Key { get; set; }

        /// <summary>
        /// Holds the ID of at most one linked multi roll class group; it is null when the entity
        /// has none.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public long? MRCGId { get; set; }


        [System.Runtime.Serialization.DataMember]
        public DateTime CreatedOn { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public int CreatedBy { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public DateTime EditedOn { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public int EditedBy { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public DateTime? RecycledOn { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public int? RecycledBy { get; protected internal set; }


        [System.Runtime.Serialization.DataMember]
        public List<RollClassGroupAllocation> Allocations { get; protected internal set; }

        [System.Runtime.Serialization.DataMember]
        public List<RollClassGroupUnavailable> Unavailables { get; protected internal set; }

        /// <summary>
        /// Starts with empty lists so callers can add children without a null check.
        /// </summary>
        public TT_RollClassGroup()
        {
            Allocations = new List<RollClassGroupAllocation>();
            Unavailables = new List<RollClassGroupUnavailable>();
        }


        /// <summary>
        /// Does not chain to the default constructor, so it creates its own empty lists before
        /// filling them.
        /// </summary>
        internal TT_RollClassGroup(DBData.Primary.Model.TT_RollClassGroup data, IEnumerable<DBData.Primary.Model.TT_RollClassGroupAllocation> allocations, IEnumerable<DBData.Primary.Model.TT_RollClassGroupUnavailable> unavailables)
        {
            Allocations = new List<RollClassGroupAllocation>();
            Unavailables = new List<RollClassGroupUnavailable>();
            ID = data.ID;
            FileID = data.TT_FileID;
            RollClassID = data.TT_RollClassID;
            Block = data.Block;
            Load = data.Load;
            Periods = data.Periods;
            Doubles = data.Doubles;
            Triples = data.Triples;
            Quadruples = data.Quadruples;
            ColourCode = data.ColourCode;
            Key = data.Key;
            // With several link rows only the first one in the collection's order is used; with
            // none, FirstOrDefault gives null and the ?. leaves MRCGId null.
            MRCGId = data?.TT_RollClassGroupMultiRollClassGroups.FirstOrDefault()?.TT_MultiRollClassGroupID;
            CreatedOn = DateTime.SpecifyKind(data.CreatedOn, DateTimeKind.Utc);
            CreatedBy = data.CreatedBy;
            EditedOn = DateTime.SpecifyKind(data.EditedOn, DateTimeKind.Utc);
            EditedBy = data.EditedBy;
            // Relabels a present timestamp as UTC without shifting its clock value; a missing one
            // stays null.
            RecycledOn = data.RecycledOn is not null ? DateTime.SpecifyKind(data.RecycledOn.Value, DateTimeKind.Utc) : null;
            RecycledBy = data.RecycledBy;

            // Each row becomes a new model object in the same order; an empty input leaves the
            // list empty.
            foreach (var a in allocations)
            {
                Allocations.Add(new RollClassGroupAllocation(a));
            }
            foreach (var a in unavailables)
            {
                Unavailables.Add(new RollClassGroupUnavailable(a));
            }

            this.data = data;
            
        }

        internal void RefreshIds()
        {
            // Needs data to be set, by the loading constructor or a Data read, or this line
            // throws.
            ID = data.ID;
            // Children are refreshed after the group's own ID, one list at a time.
            foreach (var a in Allocations)
                a.RefreshIds();
            foreach (var a in Unavailables)
                a.RefreshIds();
        }
    }
}
