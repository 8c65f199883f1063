/*
 * Reads the days and yard duty areas stored under one archived timetable in TDSContext. Two
 * methods return unexecuted queries that project name and code columns. GetTimetableDays runs the
 * same day query at once and wraps the rows as XmlDay objects. Each method filters through a join
 * to Archive_TDs, so an archiveId with no archive row gives an empty result.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using SelteRia.DBData.Primary;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        /// <summary>
        /// The query is deferred and runs only when enumerated, so the caller must enumerate it
        /// while db is still open.
        /// </summary>
        public static IQueryable GetTimetableDaysDetails(int archiveId, TDSContext db)
        {
            return from s in db.Archive_Days
                                       join a in db.Archive_TDs
                                       on s.Archive_TDID equals a.ID
                                       where a.ID.Equals(archiveId)
                                       orderby s.Order
                                       select new
                                       {
                                           Name = s.Name,
                                           Code = s.Code
                                       };
        }

        public static XmlDailyOrganiserDayData GetTimetableDays(int archiveId, TDSContext db)
        {
            XmlDailyOrganiserDayData dailyOrganiserDayData_xml = new XmlDailyOrganiserDayData();
            dailyOrganiserDayData_xml.Days = new List<XmlDay>();

            // ToList runs the query here, so the returned object holds plain rows no longer tied
            // to db, in the archive's Order sequence.
            List<XmlDay> timetableDays = (from s in db.Archive_Days
                                          join a in db.Archive_TDs
                                          on s.Archive_TDID equals a.ID
                                          where a.ID.Equals(archiveId)
                                          orderby s.Order
                                          select new XmlDay
                                          {
                                              Name = s.Name,
                                              Code = s.Code
                                          }).ToList();

            dailyOrganiserDayData_xml.Days = timetableDays;
            return dailyOrganiserDayData_xml;
        }

        public static IQueryable GetYardDutyAreasDetails(int archiveId, TDSContext db)
        {
            // Unlike the day queries this one has no orderby, so row order is whatever the
            // database returns. No carries Order for callers that need to sort.
            return from s in db.Archive_YardDutyAreas
                                      join a in db.Archive_TDs
                                      on s.Archive_TDID equals a.ID
                                      where a.ID.Equals(archiveId)
                                      select new
                                      {
                                          No = s.Order,
                                          Area_Name = s.Name,
                                          Area_Code = s.Code
                                      };
        }
    }
}
