/*
 * Maps a Tasks_Task row, the parent of seven kinds of child row: alert, email, publish, report and
 * status actions, executions and occurrences. Each child collection names its child's Task
 * navigation as the inverse. The task belongs to a School and records who created, edited and
 * recycled it as User links. LinkType and LinkID are plain ints with no navigation in this class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace SelteRia.DBData.Primary.Model
{
    [Table("Tasks_Task")]
    [Index("RecycledBy", Name = "IX_Tasks_Task_RecycledBy")]
    public class Tasks_Task
    {
        /// <summary>
        /// Every child collection starts as an empty HashSet, so code can add children to a new
        /// task and read the collections without meeting null.
        /// </summary>
        public Tasks_Task()
        {
            Tasks_AlertActions = new HashSet<Tasks_AlertAction>();
            Tasks_EmailActions = new HashSet<Tasks_EmailAction>();
            Tasks_Executions = new HashSet<Tasks_Execution>();
            Tasks_Occurrences = new HashSet<Tasks_Occurrence>();
            Tasks_PublishActions = new HashSet<Tasks_PublishAction>();
            Tasks_ReportActions = new HashSet<Tasks_ReportAction>();
            Tasks_StatusActions = new HashSet<Tasks_StatusAction>();
        }

        [Key]
        public int ID { get; set; }
        public int SchoolID { get; set; }
        public int LinkType { get; set; }
        public int LinkID { get; set; }
        /// <summary>
        /// Name holds at most 50 characters and Description at most 200. Both are Required, so
        /// their columns reject null.
        /// </summary>
        [Required]
        [StringLength(50)]
        public string Name { get; set; } = null!;
        [Required]
        [StringLength(200)]
        public string Description { get; set; } = null!;
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        /// <summary>
        /// The IX_Tasks_Task_RecycledBy index lets lookups by the recycling user avoid scanning the
        /// whole table.
        /// </summary>
        public int? RecycledBy { get; set; }

        [ForeignKey("CreatedBy")]
        [InverseProperty("Tasks_TaskCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; } = null!;
        [ForeignKey("EditedBy")]
        [InverseProperty("Tasks_TaskEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; } = null!;
        [ForeignKey("RecycledBy")]
        [InverseProperty("Tasks_TaskRecycledByNavigations")]
        public virtual User? RecycledByNavigation { get; set; }
        [ForeignKey("SchoolID")]
        [InverseProperty("Tasks_Tasks")]
        public virtual School School { get; set; } = null!;
        [InverseProperty("Task")]
        public virtual ICollection<Tasks_AlertAction> Tasks_AlertActions { get; set; }
        [InverseProperty("Task")]
        public virtual ICollection<Tasks_EmailAction> Tasks_EmailActions { get; set; }
        [InverseProperty("Task")]
        public virtual ICollection<Tasks_Execution> Tasks_Executions { get; set; }
        [InverseProperty("Task")]
        public virtual ICollection<Tasks_Occurrence> Tasks_Occurrences { get; set; }
        [InverseProperty("Task")]
        public virtual ICollection<Tasks_PublishAction> Tasks_PublishActions { get; set; }
        [InverseProperty("Task")]
        public virtual ICollection<Tasks_ReportAction> Tasks_ReportActions { get; set; }
        [InverseProperty("Task")]
        public virtual ICollection<Tasks_StatusAction> Tasks_StatusActions { get; set; }
    }
}
