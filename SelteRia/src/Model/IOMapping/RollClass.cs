/*
 * Converts roll classes between this exchange shape and the TT_RollClass entity, in both
 * directions. Import matches a roll class to its year level by the level's GUID Key. Export
 * matches it by the level's database ID and writes that level's Key back out as YearLevelID. Both
 * directions use inner joins, so roll classes without a matching year level are left out.
 */
using AutoMapper;
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Model.IOMapping
{
    public class RollClass
    {
        public Guid RollClassID { get; set; }
        public Guid? YearLevelID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// Keeps the incoming GUID as Key, so a later export returns the same RollClassID. Created
        /// and edited audit fields both get userId and the current time.
        /// </summary>
        public static TT_RollClass ImportRollClass(TT_YearLevel yearLevel, RollClass data, int schoolId, int userId)
        {
            return new TT_RollClass()
            {
                Key = data.RollClassID,
                TT_YearLevelID = yearLevel.ID,
                Code = data.Code,
                Name = data.Name,
                CreatedBy = userId,
                CreatedOn = DatesAndTimes.Now,
                EditedBy = userId,
                EditedOn = DatesAndTimes.Now
            };
        }

        public static IEnumerable<TT_RollClass> ImportRollClasses(IEnumerable<TT_YearLevel> yearLevels, IEnumerable<RollClass> data, int schoolId, int userId)
        {
            var rollClasses = new List<TT_RollClass>();

            // A roll class whose YearLevelID is null or matches no year level Key is dropped. One
            // that matches several year levels yields one entity per match.
            foreach (var item in from p in data
                                 join q in yearLevels
                                   on p.YearLevelID equals q.Key
                                 select new
                                 {
                                     YearLevel = q,
                                     RollClass = p
                                 })
            {
                rollClasses.Add(ImportRollClass(item.YearLevel, item.RollClass, schoolId, userId));
            }

            return rollClasses;
        }

        /// <summary>
        /// YearLevelID comes from the passed year level's Key, not from data.
        /// </summary>
        public static RollClass ExportRollClass(TT_YearLevel yearLevel, TT_RollClass data)
        {
            return new RollClass()
            {
                RollClassID = data.Key,
                YearLevelID = yearLevel.Key,
                Code = data.Code,
                Name = data.Name
            };
        }

        public static IEnumerable<RollClass> ExportRollClasses(IEnumerable<TT_YearLevel> yearLevels, IEnumerable<TT_RollClass> data)
        {
            var rollClasses = new List<RollClass>();

            // Joins on the database ID (TT_YearLevelID to ID), unlike import, which joins on the
            // GUID Key.
            foreach (var item in from p in data
                                 join q in yearLevels
                                   on p.TT_YearLevelID equals q.ID
                                 select new
                                 {
                                     YearLevel = q,
                                     RollClass = p
                                 })
            {
                rollClasses.Add(ExportRollClass(item.YearLevel, item.RollClass));
            }

            return rollClasses;
        }
    }
}
