/*
 * Carries a user group's name and six long permission values between a stored UserGroup entity and
 * callers. The data constructor copies an entity and keeps it. UserGroupData writes the current
 * values onto that kept entity, or onto a new one, on every read, and RefreshIds then reads the ID
 * back from it.
 */
using AutoMapper;
using System;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model
{
    [DataContract]
    public class TDS_UserGroup
    {
        /// <summary>
        /// Either the entity this group was built from or one that UserGroupData created; it stays
        /// null for a default-constructed group until UserGroupData is read.
        /// </summary>
        private UserGroup userGroup;

        [DataMember]
        public int ID { get; set; }
        [DataMember]
        public int SchoolID { get; set; }
        [DataMember]
        public string GroupName { get; set; }
        [DataMember]
        public long ReadSinglePermissions { get; set; }
        [DataMember]
        public long ReadMultiPermissions { get; set; }
        [DataMember]
        public long ReadAdminPermissions { get; set; }
        [DataMember]
        public long WriteSinglePermissions { get; set; }
        [DataMember]
        public long WriteMultiPermissions { get; set; }
        [DataMember]
        public long WriteAdminPermissions { get; set; }
        /// <summary>
        /// Derived, not stored: the data constructor sets it from SchoolID == 0, and UserGroupData
        /// does not write it back.
        /// </summary>
        [DataMember]
        public bool Standard { get; set; }
        /// <summary>
        /// RecycledBy and RecycledOn can be set only within the assembly, and UserGroupData copies
        /// both onto the entity.
        /// </summary>
        [DataMember]
        public int? RecycledBy { get; internal set; }
        [DataMember]
        public DateTime? RecycledOn { get; internal set; }

        internal bool HasUserGroup()
        {
            return userGroup != null;
        }

        internal UserGroup UserGroupData
        {
            get
            {
                if (userGroup == null) {
                    userGroup = new UserGroup();
                }

                userGroup.ID = ID;
                userGroup.SchoolID = SchoolID;
                userGroup.GroupName = GroupName;
                userGroup.ReadSinglePermissions = ReadSinglePermissions;
                userGroup.ReadMultiPermissions = ReadMultiPermissions;
                userGroup.ReadAdminPermissions = ReadAdminPermissions;
                userGroup.WriteSinglePermissions = WriteSinglePermissions;
                userGroup.WriteMultiPermissions = WriteMultiPermissions;
                userGroup.WriteAdminPermissions = WriteAdminPermissions;
                userGroup.RecycledBy = RecycledBy;
                userGroup.RecycledOn = RecycledOn;

                return userGroup;
            }
        }

        public TDS_UserGroup()
        {
            ID = 0;
            // SchoolID keeps its default of 0; Standard is set to false directly rather than
            // derived from it.
            GroupName = "New Group";
            ReadSinglePermissions = 0;
            ReadMultiPermissions = 0;
            ReadAdminPermissions = 0;
            WriteSinglePermissions = 0;
            WriteMultiPermissions = 0;
            WriteAdminPermissions = 0;
            Standard = false;
        }

        internal TDS_UserGroup(UserGroup data)
        {
            ID = data.ID;
            SchoolID = data.SchoolID;
            GroupName = data.GroupName;
            ReadSinglePermissions = data.ReadSinglePermissions;
            ReadMultiPermissions = data.ReadMultiPermissions;
            ReadAdminPermissions = data.ReadAdminPermissions;
            WriteSinglePermissions = data.WriteSinglePermissions;
            WriteMultiPermissions = data.WriteMultiPermissions;
            WriteAdminPermissions = data.WriteAdminPermissions;
            // For example, an entity with SchoolID 0 gives Standard true, and SchoolID 12 gives
            // false.
            Standard = data.SchoolID == 0;
            RecycledBy = data.RecycledBy;
            // SpecifyKind labels the stored time as UTC without shifting it; a null stays null.
            RecycledOn = data.RecycledOn == null ? null : DateTime.SpecifyKind(data.RecycledOn.Value, DateTimeKind.Utc);

            userGroup = data;
        }

        /// <summary>
        /// Needs a held entity, so call it only after the data constructor or a read of
        /// UserGroupData; only ID is refreshed.
        /// </summary>
        internal void RefreshIds()
        {
            ID = userGroup.ID;
        }
    }
}
