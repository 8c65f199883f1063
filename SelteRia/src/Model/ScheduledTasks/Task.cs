using System;
using System.Linq;
using System.Runtime.Serialization;

using Newtonsoft.Json;

using DBModel = SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.ScheduledTasks
{
    /// <summary>
    /// Business object for a scheduled task, with summary values derived from its occurrences,
    /// actions and executions.
    /// </summary>
    [DataContract]
    public class Task
    {
        private DBModel.Tasks_Task task;
        /// <summary>
        /// Only the stored columns are copied back; Type, TypeName, Repeating, ActionCount and
        /// NextExecution are derived on load and never saved.
        /// </summary>
        internal DBModel.Tasks_Task TaskData
        {
            get
            {
                if (task == null)
                {
                    //If task is not yet set, create new secondary object
                    task = new DBModel.Tasks_Task();
                }

                // Make sure properties are up-to-date with values of the primary object
                task.SchoolID = SchoolID;
                task.LinkType = (int)LinkType;
                task.LinkID = LinkID;
                task.Name = Name;
                task.Description = Description;
                task.CreatedBy = CreatedBy;
                task.CreatedOn = CreatedOn;
                task.EditedOn = EditedOn;
                task.EditedBy = EditedBy;
                task.RecycledBy = RecycledBy;
                task.RecycledOn = RecycledOn;

                // Return the secondary object, from within the interface the secondary object and
                // all of the property values seemless match the primary object
                return task;
            }
        }

        public bool HasData => task != null;

        #region Properties
        [DataMember]
        public int ID { get; protected internal set; } //With a protected setter, this property could be coppied and data-mapper updated when it is saved
        [DataMember]
        public int SchoolID { get; protected internal set; }
        [DataMember]
        public LinkTypes LinkType { get; set; }
        [DataMember]
        public int LinkID { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public string Description { get; set; }
        [DataMember]
        public TaskType Type { get; set; }
        [DataMember]
        public string TypeName { get; set; }
        [DataMember]
        public Occurrence.RepeatType Repeating { get; set; }
        [DataMember]
        public int ActionCount { get; set; }
        [DataMember]
        public DateTime? NextExecution { get; set; }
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

        public Task() //The default constructor is for new business object instances
        {
            //Business layer can set default ie: EmployeeNumber = 0; or Active = true; or UserRoleCD = "ADM";
            //If default constructors set too many default (this) store internally in the business layer and update as properties changes 
        }
        /// <summary>
        /// The specific constructor is for when retrieving the first list of business objects and the primary object is known to exist
        /// </summary>
        /// <summary>Query projection through the mapping constructor below.</summary>
        public static System.Linq.Expressions.Expression<Func<DBModel.Tasks_Task, Task>> Projection => a => new Task(a);

        internal Task(DBModel.Tasks_Task task)
        {
            //This gives the business layer secondary access to fields and property setters without allowing others layers to use non-public methods
            ID = task.ID;
            SchoolID = task.SchoolID;
            LinkType = (LinkTypes)task.LinkType;
            LinkID = task.LinkID;
            Name = task.Name;
            Description = task.Description;
            // Only the first occurrence is used; a task with no occurrence counts as a one-off
            // date that does not repeat.
            if (task.Tasks_Occurrences.Any())
            {
                DBModel.Tasks_Occurrence occurrence = task.Tasks_Occurrences.Take(1).Single();
                // Days set means weekday selection, otherwise a single date.
                Type = occurrence.Days.HasValue ? TaskType.Select_Days_Of_The_Week : TaskType.This_Date_Only;
                // A null Repeat maps to 0, which is RepeatType.None.
                Repeating = (Occurrence.RepeatType)(occurrence.Repeat ?? 0);
            }
            else
            {
                Type = TaskType.This_Date_Only;
                Repeating = Occurrence.RepeatType.None;
            }
            // Display text follows Type, so it must change whenever TaskType gains a value.
            TypeName = Type == TaskType.This_Date_Only ? "This Date Only" : "Select Days Of The Week";
            // Counts live actions across all five action tables; a recycled action has RecycledOn
            // set and is left out. For example 2 live alerts and 1 live publish give 3.
            ActionCount = task.Tasks_AlertActions.Where(a => !a.RecycledOn.HasValue).Count() +
                task.Tasks_EmailActions.Where(a => !a.RecycledOn.HasValue).Count() +
                task.Tasks_PublishActions.Where(a => !a.RecycledOn.HasValue).Count() +
                task.Tasks_ReportActions.Where(a => !a.RecycledOn.HasValue).Count() +
                task.Tasks_StatusActions.Where(a => !a.RecycledOn.HasValue).Count();
            // Takes the first pending execution that is neither complete nor failed, in collection
            // order, not necessarily the earliest date; stays null when none is pending.
            if (task.Tasks_Executions.Where(p => p.Complete.Equals(false) && p.Error.Equals(false)).Any())
            {
                NextExecution = DateTime.SpecifyKind(task.Tasks_Executions.Where(p => p.Complete.Equals(false) && p.Error.Equals(false)).Take(1).Single().Date, DateTimeKind.Utc);
            }
            CreatedBy = task.CreatedBy;
            CreatedOn = DateTime.SpecifyKind(task.CreatedOn, DateTimeKind.Utc);
            EditedOn = DateTime.SpecifyKind(task.EditedOn, DateTimeKind.Utc);
            EditedBy = task.EditedBy;
            RecycledBy = task.RecycledBy;
            RecycledOn = task.RecycledOn == null ? null : DateTime.SpecifyKind(task.RecycledOn.Value, DateTimeKind.Utc);
        }
        /// Business logic should not have to update IDs on new instances or an incresed change serial number on save or edit
        /// The primary object manages this and is populated back into the secondary object
        internal void RefreshIDs()
        {
            ID = task.ID;
        }

        /// <summary>
        /// LinkTypes has no explicit values, so AdminConsole is stored as 0 and WebPreferences as
        /// 1.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public enum LinkTypes
        {
            AdminConsole,   //1.1.1 Admin Console
            WebPreferences  //2.? Web Preferences 
        }
        [DataContract]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public enum TaskType
        {
            /// <summary>
            /// Numbering starts at 1, so a default TaskType of 0 is not a named value.
            /// </summary>
            [EnumMember]
            This_Date_Only = 1, //The database keeps this as a DateTime in the occurrance table
            [EnumMember]
            Select_Days_Of_The_Week //The database keeps this as an Int in the occurrance table and the value is a mathmatical sum of the days
        }
    }
}
