/*
 * Holds a directory group's id, deletion state, names and visibility, built either empty or from
 * raw strings.
 */
using System;

namespace ZenvaFen.Security.OpenID
{
    public class UserGroup
    {
        public Guid Id { get; set; }
        public bool IsDeleted { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string Visibility { get; set; }

        public UserGroup()
        {

        }

        public UserGroup(string id, string deletedDateTime, string description, string displayName, string visiblity)
        {
            this.Id = new Guid(id);
            // A null or empty deletion time, or one still in the future, means not deleted; the id
            // string must parse as a Guid or the constructor throws.
            this.IsDeleted = !string.IsNullOrEmpty(deletedDateTime) && DateTime.Parse(deletedDateTime) < DateTime.Now;
            this.DisplayName = displayName;
            this.Description = description;
            this.Visibility = visiblity;
        }
    }
}
