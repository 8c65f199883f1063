/*
 * Defines a numbered preference for an option, optionally tied to a class, with a projection from
 * the database preference entity.
 */
using AutoMapper;
using System;
using System.Linq.Expressions;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model.StudentOptions
{
    public class SO_Preference
    {
        public long ID { get; set; }
        public int FileID { get; set; }
        public long OptionID { get; set; }
        public long? ClassID { get; set; }
        public int PreferenceNo { get; set; }

        /// <summary>
        /// ClassID is nullable and projects as null when the entity's SO_ClassID is null.
        /// PreferenceNo is copied unchanged.
        /// </summary>
        public static Expression<Func<SelteRia.DBData.Primary.Model.SO_Preference, SO_Preference>> Projection =>
            preference => new SO_Preference()
            {
                ID = preference.ID,
                FileID = preference.SO_FileID,
                OptionID = preference.SO_OptionID,
                ClassID = preference.SO_ClassID,
                PreferenceNo = preference.PreferenceNo
            };
    }
}
