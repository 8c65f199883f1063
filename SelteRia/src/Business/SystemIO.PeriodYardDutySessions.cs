/*
 * Builds a numbered timetable listing where each period sits beside the yard duty sessions held
 * before or after it. Session rows and plain period rows are unioned, then sorted by day, period
 * and session position, then numbered in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using System.Xml.Serialization;
using SelteRia.Model.TDArchive;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
        public static IEnumerable GetPeriodAndYardDutySessions(BaseArchiveData baseData)
        {
            // The deferred final Select captures this counter and increments it per element, so
            // row numbers follow enumeration order.
            int row = 1;
            // Both projections share property names, types and order, so they are one anonymous
            // type, which Union needs; rows equal in every property collapse into one.
            return (from a in baseData.Periods
                      join b in baseData.YardDutySessions on a.ID equals b.PeriodID
                      join c in baseData.Days on a.DayID equals c.ID
                      select new
                      {
                          Day_Code = c.Code,
                          Day_No = c.Order,
                          Period_No = a.Order,
                          Period_Code_ForwardSlash_Yard_Duty_Session_Code = ((b.Precedes ? "Before " : "After ") + a.Code + " (0)"),
                          Period_ForwardSlash_Yard_Duty_Session_Guid = AddCurlyBraces(b.SessionKey ?? Guid.Empty),
                          Is_Yard_Duty_Session = "TRUE",
                          SessionNo = (b.Precedes ? -1 : 1) * b.Order
                      }).Union
                        (from a in baseData.Periods
                         join b in baseData.Days on a.DayID equals b.ID
                         orderby b.Order, a.Order
                         select new
                         {
                             Day_Code = b.Code,
                             Day_No = b.Order,
                             Period_No = a.Order,
                             Period_Code_ForwardSlash_Yard_Duty_Session_Code = a.Code,
                             Period_ForwardSlash_Yard_Duty_Session_Guid = AddCurlyBraces(a.PeriodKey ?? Guid.Empty),
                             Is_Yard_Duty_Session = "",
                             SessionNo = 0
                         }).OrderBy(a => a.Day_No).ThenBy(a => a.Period_No).ThenBy(a => a.SessionNo).Select(a => new { Row_No = row++, a.Day_Code, a.Day_No, a.Period_No, a.Period_Code_ForwardSlash_Yard_Duty_Session_Code, a.Period_ForwardSlash_Yard_Duty_Session_Guid, a.Is_Yard_Duty_Session});
        }
    }
}
