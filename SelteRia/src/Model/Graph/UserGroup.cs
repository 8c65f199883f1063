using System;

namespace SelteRia.Model.Graph
{
    public class UserGroup
    {
        public Guid Id { get; set; }
        public bool IsDeleted { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Visibility { get; set; }

        /// <summary>
        /// Describes a directory group and builds it from raw strings.
        /// </summary>
        public UserGroup() { }
        public UserGroup(string id, string deletedDateTime, string description, string displayName, string visiblity)
        {
            this.Id = new Guid(id);
            // Marks the group deleted only when deletedDateTime is non-empty and parses to a time
            // before local now; an unparseable date makes DateTime.Parse throw, and a malformed id
            // makes the Guid constructor throw.
            this.IsDeleted = !string.IsNullOrEmpty(deletedDateTime) && DateTime.Parse(deletedDateTime) < DateTime.Now ? true : false;
            this.DisplayName = displayName;
            this.Description = description;
            this.Visibility = visiblity;
        }
    }
}
