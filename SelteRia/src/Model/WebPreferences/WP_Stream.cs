/*
 * Serializable model of a WP_Stream database record together with the stream's groups, built
 * either empty or from a loaded record. The data constructor copies every column and marks the
 * three timestamps as UTC. It wraps each group record in a WP_StreamGroup and keeps the record
 * itself. Reading the internal Data property does the reverse: it writes the current property
 * values back onto that same record, or onto a new one if none is held. The record's ID is never
 * written back, and RefreshIDs copies it into ID when it has to be read again.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using WP_Stream_Data = SelteRia.DBData.Primary.Model.WP_Stream;
using WP_StreamGroup_Data = SelteRia.DBData.Primary.Model.WP_StreamGroup;

namespace SelteRia.Model.WebPreferences
{
    [DataContract]
    public class WP_Stream
    {
        /// <summary>
        /// The record this model was built from. It is null after the parameterless constructor
        /// until Data is first read.
        /// </summary>
        private WP_Stream_Data data;
        /// <summary>
        /// Each read pushes the current property values onto the held record and returns it, so
        /// later changes to the properties reach the record only on the next read.
        /// </summary>
        internal WP_Stream_Data Data
        {
            get
            {
                if (this.data == null)
                {
                    this.data = new WP_Stream_Data();
                }

                // ID and Groups are not copied here: the record keeps its own ID, and group
                // records are reached through each WP_StreamGroup's own Data.
                this.data.WP_FileID = FileID;
                this.data.Name = Name;
                this.data.MinUnitValue = MinUnitValue;
                this.data.MaxUnitValue = MaxUnitValue;
                this.data.Instructions = Instructions;
                this.data.ReceiptInstructions = ReceiptInstructions;
                this.data.SignatureRequiredMode = SignatureRequiredMode;
                this.data.Status = Status;
                this.data.Order = Order;
                this.data.CreatedOn = CreatedOn;
                this.data.CreatedBy = CreatedBy;
                this.data.EditedOn = EditedOn;
                this.data.EditedBy = EditedBy;
                this.data.RecycledOn = RecycledOn;
                this.data.RecycledBy = RecycledBy;

                return this.data;
            }
        }

        /// <summary>
        /// True once a record is held, either because the data constructor ran or because Data has
        /// been read at least once.
        /// </summary>
        public bool HasData => this.data != null;

        [DataMember]
        public long ID { get; protected internal set; }
        [DataMember]
        public int FileID { get; protected internal set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int MinUnitValue { get; set; }
        [DataMember]
        public int MaxUnitValue { get; set; }
        [DataMember]
        public string Instructions { get; set; }
        [DataMember]
        public string ReceiptInstructions { get; set; }
        [DataMember]
        public int? SignatureRequiredMode { get; set; }
        [DataMember]
        public bool Status { get; set; }
        [DataMember]
        public int Order { get; set; }
        [DataMember]
        public DateTime CreatedOn { get; protected internal set; }
        [DataMember]
        public int CreatedBy { get; protected internal set; }
        [DataMember]
        public DateTime EditedOn { get; protected internal set; }
        [DataMember]
        public int EditedBy { get; protected internal set; }
        [DataMember]
        public DateTime? RecycledOn { get; protected internal set; }
        [DataMember]
        public int? RecycledBy { get; protected internal set; }
        [DataMember]
        public List<WP_StreamGroup> Groups { get; protected internal set; }

        /// <summary>
        /// Groups starts as an empty list so that callers can add to it straight away; all other
        /// properties keep their type defaults.
        /// </summary>
        public WP_Stream()
        {
            this.Groups = new List<WP_StreamGroup>();
        }

        /// <summary>
        /// Copies each column from the record. When groups is null, Groups stays empty rather than
        /// null.
        /// </summary>
        public WP_Stream(WP_Stream_Data data, IEnumerable<WP_StreamGroup_Data> groups)
            : this()
        {
            this.ID = data.ID;
            this.FileID = data.WP_FileID;
            this.Name = data.Name;
            this.MinUnitValue = data.MinUnitValue;
            this.MaxUnitValue = data.MaxUnitValue;
            this.Instructions = data.Instructions;
            this.ReceiptInstructions = data.ReceiptInstructions;
            this.SignatureRequiredMode = data.SignatureRequiredMode;
            this.Status = data.Status;
            this.Order = data.Order;
            // SpecifyKind only relabels the value and does not convert it: a stored 09:30 with no
            // kind becomes 09:30 UTC.
            this.CreatedOn = DateTime.SpecifyKind(data.CreatedOn, DateTimeKind.Utc);
            this.CreatedBy = data.CreatedBy;
            this.EditedOn = DateTime.SpecifyKind(data.EditedOn, DateTimeKind.Utc);
            this.EditedBy = data.EditedBy;
            // A null RecycledOn stays null; only a present value is marked as UTC.
            this.RecycledOn = data.RecycledOn.HasValue
                ? DateTime.SpecifyKind(data.RecycledOn.Value, DateTimeKind.Utc)
                : null;
            this.RecycledBy = data.RecycledBy;

            if (groups != null)
                foreach (var item in groups)
                    this.Groups.Add(new WP_StreamGroup(item));

            // The record is kept so that Data and RefreshIDs work on it later.
            this.data = data;
        }

        /// <summary>
        /// Takes the groups from the record's own WP_StreamGroups navigation, so that collection
        /// needs to be loaded for Groups to be filled.
        /// </summary>
        public WP_Stream(WP_Stream_Data data)
            : this(data, data.WP_StreamGroups)
        {
        }

        /// <summary>
        /// Reads ID back from the held record, so it reflects an ID assigned to that record after
        /// this model was built. It needs a record to be held.
        /// </summary>
        public void RefreshIDs()
        {
            ID = data.ID;
        }
    }
}
