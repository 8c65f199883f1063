using System;
using System.Linq;
using System.Runtime.Serialization;


using SelteRia.DBData.Primary;

using Newtonsoft.Json;

using DBModel = SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.ScheduledTasks
{
    /// <summary>
    /// Business object for a task action that publishes a timetable file of the given type.
    /// </summary>
    [DataContract]
    public class PublishAction
    {
        private DBModel.Tasks_PublishAction action;
        /// <summary>
        /// Type is stored as its int value; ActionType and Details are not mapped and exist only on
        /// the business object.
        /// </summary>
        internal DBModel.Tasks_PublishAction ActionData
        {
            get
            {
                if (action == null)
                {
                    //If action is not yet set, create new secondary object
                    action = new DBModel.Tasks_PublishAction();
                }

                // Make sure properties are up-to-date with values of the primary object
                action.TaskID = TaskID;
                action.Type = (int)Type;
                action.FileID = FileID;
                action.CreatedBy = CreatedBy;
                action.CreatedOn = CreatedOn;
                action.EditedOn = EditedOn;
                action.EditedBy = EditedBy;
                action.RecycledBy = RecycledBy;
                action.RecycledOn = RecycledOn;

                // Return the secondary object, from within the interface the secondary object and
                // all of the property values seemless match the primary object
                return action;
            }
        }

        /// <summary>
        /// True only once ActionData has been read; construction from a record does not set it.
        /// </summary>
        public bool HasData => action != null;

        #region Properties
        [DataMember]
        public int ID { get; protected internal set; } //With a protected setter, this property could be coppied and data-mapper updated when it is saved
        [DataMember]
        public int TaskID { get; protected internal set; }
        [DataMember]
        public PublishFileType Type { get; set; }
        [DataMember]
        public string ActionType { get; set; }
        [DataMember]
        public string Details { get; set; }
        [DataMember]
        public int FileID { get; set; }
        [DataMember]
        public DateTime CreatedOn { get; protected internal set; } //With a protected setter, this property could be coppied and data-mapper updated when it is saved
        [DataMember]
        public int CreatedBy { get; protected internal set; }
        [DataMember]
        public DateTime EditedOn { get; protected internal set; }
        [DataMember]
        public int EditedBy { get; protected internal set; }
        [DataMember]
        public int? RecycledBy { get; internal set; } = null; //This forces recycling to pass though the interface and the programmer cannot miss this BL update
        [DataMember]
        public DateTime? RecycledOn { get; internal set; } = null; //This forces recycling to pass though the interface and the programmer cannot miss this BL update
        #endregion Properties

        public PublishAction() //The default constructor is for new business object instances
        {
            // Placeholder text shown until a file is picked; the record constructor overwrites it
            // when details are given or the file is found.
            Details = "Click Browse...";
            ActionType = "Publish";
        }
        /// <summary>
        /// The specific constructor is for when retrieving the first list of business objects and the primary object is known to exist
        /// </summary>
        internal PublishAction(DBModel.Tasks_PublishAction action)
            : this(action, null)
        {
        }
        internal PublishAction(DBModel.Tasks_PublishAction action, string details)
            : this() //Let action inherit the default settings of the business layer defaults
        {
            //This gives the business layer secondary access to fields and property setters without allowing others layers to use non-public methods
            ID = action.ID;
            TaskID = action.TaskID;
            Type = (PublishFileType)action.Type;
            FileID = action.FileID;

            if (details != null)
            {
                Details = details;
            }
            else
            {
                // Opens a separate primary-connection context for every action built without
                // details, so loading many actions this way costs one or more queries each.
                using (TDSContext context = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
                {
                    switch (Type)
                    {
                        case PublishFileType.TDF:
                            // When no file matches FileID, or Type is Unknown, Details keeps the
                            // default placeholder.
                            if (context.TDFXes.Where(p => p.ID.Equals(FileID)).Any())
                            {
                                // Runs a second query for the name; Take(1).Single() returns the
                                // first match even if several rows share the ID.
                                Details = string.Format("Publish TDF file {0}", context.TDFXes.Where(p => p.ID.Equals(FileID)).Select(p => p.DisplayName).Take(1).Single());
                            }
                            break;
                        case PublishFileType.SOF:
                            if (context.SOFXes.Where(p => p.ID.Equals(FileID)).Any())
                            {
                                Details = string.Format("Publish SOF file {0}", context.SOFXes.Where(p => p.ID.Equals(FileID)).Select(p => p.DisplayName).Take(1).Single());
                            }
                            break;
                        case PublishFileType.DOF:
                            if (context.DOFs.Where(p => p.ID.Equals(FileID)).Any())
                            {
                                Details = string.Format("Publish DOF file {0}", context.DOFs.Where(p => p.ID.Equals(FileID)).Select(p => p.DisplayName).Take(1).Single());
                            }
                            break;
                    }
                }
            }

            CreatedBy = action.CreatedBy;
            CreatedOn = DateTime.SpecifyKind(action.CreatedOn, DateTimeKind.Utc);
            EditedOn = DateTime.SpecifyKind(action.EditedOn, DateTimeKind.Utc);
            EditedBy = action.EditedBy;
            RecycledBy = action.RecycledBy;
            RecycledOn = action.RecycledOn == null ? null : DateTime.SpecifyKind(action.RecycledOn.Value, DateTimeKind.Utc);
        }
        /// Business logic should not have to update IDs on new instances or an incresed change serial number on save or edit
        /// The primary object manages this and is populated back into the secondary object
        internal void RefreshIDs()
        {
            ID = action.ID;
        }

        [DataContract]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public enum PublishFileType
        {
            [EnumMember]
            Unknown,
            [EnumMember]
            TDF,
            [EnumMember]
            SOF,
            [EnumMember]
            DOF
        }
    }
}
