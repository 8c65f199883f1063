/*
 * Joins each teacher's yard duty to its area, session, timeframe, teacher and period, then returns
 * anonymous rows ordered by session and area with running row numbers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Dynamic;
using System.Linq;
using SelteRia.Model;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        public static IEnumerable GetYardDutyAllocationDetails(DateTime date, string dayCode, IEnumerable<TimeframeArchive> timeframes, BaseArchiveData baseData, Model.Daily.BaseTeacherDOData teacherData, BaseTeacherArchiveData baseTcData, IEnumerable<Model.Daily.TeacherDetail> teacherList)
        {
            // The query captures this counter and only runs on enumeration, after sorting, so a
            // second enumeration keeps counting upward.
            int row = 1;

            // All joins are inner: a duty lacking any match disappears, and a session with several
            // timeframes repeats the duty.
            var details = from a in baseTcData.TeacherYardDuties
                          join b in baseData.YardDutyAreas on a.YardDutyAreaID equals b.ID
                          join c in baseData.YardDutySessions on a.YardDutySessionID equals c.ID
                          join d in timeframes on c.ID equals d.YardDutySessionId
                          join e in teacherList on a.TeacherID equals e.ArchiveTeacherID
                          join g in baseData.Periods on c.PeriodID equals g.ID
                          orderby c.Order, b.Order
                          select new
                          {
                              Row = row++,
                              AreaCode = b.Code,
                              TeacherCode = e.Code,
                              Load = c.Load * 100,
                              WithinPeriod = (c.Precedes ? "Before " : "After ") + g.Code + " (0)"
                          };

            return details;
        }
    }
}
