/*
 * Stores a person's name, gender, optional picture and audit fields. It is also the hub that links
 * the person to contacts, addresses, email addresses, numbers, subscriptions, schools, student and
 * teacher records, users and parent confirmations. Each link is a collection that EF Core matches
 * through the child's Person, Owner or Contact navigation. Three User references record who
 * created, edited and recycled the row, and RecycledBy is indexed. Status, IsDeleted and
 * IsArchived are separate flags that this class never keeps in step.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelteRia.DBData.Primary.Model
{
    [Table("Person")]
    [Index(nameof(RecycledBy), Name = "IX_Person_RecycledBy")]
    public class Person
    {
        /// <summary>
        /// Every collection is created here, so code can add related rows to a new person without
        /// null checks.
        /// </summary>
        public Person()
        {
            ContactOwners = new HashSet<Contact>();
            Contacts = new HashSet<Contact>();
            OrganisationPeople = new HashSet<OrganisationPerson>();
            PersonAddresses = new HashSet<PersonAddress>();
            PersonEmailAddresses = new HashSet<PersonEmailAddress>();
            PersonNumbers = new HashSet<PersonNumber>();
            ProductSubscriptions = new HashSet<ProductSubscription>();
            SchoolContacts = new HashSet<SchoolContact>();
            SchoolPeople = new HashSet<SchoolPerson>();
            Students = new HashSet<Student>();
            Teachers = new HashSet<Teacher>();
            Users = new HashSet<User>();
            WP_ParentConfirmations = new HashSet<WP_ParentConfirmation>();
        }

        [Key]
        public int ID { get; set; }
        [Required]
        [StringLength(15)]
        public string Title { get; set; } = "";
        [Required]
        [StringLength(255)]
        public string FirstName { get; set; }
        [StringLength(255)]
        public string MiddleName { get; set; }
        [Required]
        [StringLength(255)]
        public string LastName { get; set; }
        [StringLength(255)]
        public string OtherNames { get; set; }
        [Required]
        [StringLength(5)]
        public string Gender { get; set; }
        /// <summary>
        /// The picture bytes sit inline in this row with no length limit, so loading a full Person
        /// entity reads the whole file unless the query projects it away.
        /// </summary>
        public byte[] ProfilePictureFile { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime CreatedOn { get; set; }
        public int CreatedBy { get; set; }
        [Column(TypeName = "datetime")]
        public DateTime EditedOn { get; set; }
        public int EditedBy { get; set; }
        /// <summary>
        /// Status is declared nullable in C#, but Required makes the column non-null, so saving a
        /// null value fails validation. A new person starts live (true) and untitled (""), as the
        /// adders that name neither expect.
        /// </summary>
        [Required]
        public bool? Status { get; set; } = true;
        /// <summary>
        /// Null RecycledOn and RecycledBy mean no recycle has been recorded; the index on
        /// RecycledBy serves queries over that column.
        /// </summary>
        [Column(TypeName = "datetime")]
        public DateTime? RecycledOn { get; set; }
        public int? RecycledBy { get; set; }
        public bool IsDeleted { get; set; }
        public bool IsArchived { get; set; }

        /// <summary>
        /// User has three relations to Person, so InverseProperty names the User collection that
        /// each foreign key belongs to.
        /// </summary>
        [ForeignKey("CreatedBy")]
        [InverseProperty("PersonCreatedByNavigations")]
        public virtual User CreatedByNavigation { get; set; }
        [ForeignKey("EditedBy")]
        [InverseProperty("PersonEditedByNavigations")]
        public virtual User EditedByNavigation { get; set; }
        [ForeignKey("RecycledBy")]
        [InverseProperty("PersonRecycledByNavigations")]
        public virtual User? RecycledByNavigation { get; set; }
        /// <summary>
        /// Contact points at Person twice, as Person and as Owner. ContactOwners therefore holds
        /// contacts whose Person is this row, and Contacts holds those whose Owner is this row.
        /// </summary>
        [InverseProperty("Person")]
        public virtual ICollection<Contact> ContactOwners { get; set; }
        [InverseProperty("Owner")]
        public virtual ICollection<Contact> Contacts { get; set; }
        [InverseProperty("Person")]
        public virtual ICollection<OrganisationPerson> OrganisationPeople { get; set; }
        [InverseProperty("Person")]
        public virtual ICollection<PersonAddress> PersonAddresses { get; set; }
        [InverseProperty("Person")]
        public virtual ICollection<PersonEmailAddress> PersonEmailAddresses { get; set; }
        [InverseProperty("Person")]
        public virtual ICollection<PersonNumber> PersonNumbers { get; set; }
        /// <summary>
        /// ProductSubscription links here through its Owner navigation.
        /// </summary>
        [InverseProperty("Owner")]
        public virtual ICollection<ProductSubscription> ProductSubscriptions { get; set; }
        /// <summary>
        /// SchoolContact and WP_ParentConfirmation both reach this row through a navigation named
        /// Contact.
        /// </summary>
        [InverseProperty("Contact")]
        public virtual ICollection<SchoolContact> SchoolContacts { get; set; }
        [InverseProperty("Person")]
        public virtual ICollection<SchoolPerson> SchoolPeople { get; set; }
        [InverseProperty("Person")]
        public virtual ICollection<Student> Students { get; set; }
        [InverseProperty("Person")]
        public virtual ICollection<Teacher> Teachers { get; set; }
        [InverseProperty("Person")]
        public virtual ICollection<User> Users { get; set; }
        [InverseProperty("Contact")]
        public virtual ICollection<WP_ParentConfirmation> WP_ParentConfirmations { get; set; }
    }
}
