/*
 * Loads the day's reference data for a calendar into static members of the class and turns a set
 * of timeframes into display text. LoadBaseData awaits each fetch in turn, so every one finishes
 * before the next starts, and each call replaces the values shared by the whole class.
 * ProcessTimeframesCollection sorts timeframes by Order and folds consecutive runs into ranges. It
 * builds that text through AppendSingle and AppendBridge. It returns a short form built from codes
 * and a long form built from names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Business.DailyOrganiser;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class GeneralAccess
    {
        /// <summary>
        /// Fills the shared static data for one calendar, date and requestor, one awaited fetch at
        /// a time. Anything that reads these members should run only after this has completed.
        /// </summary>
        private static async Task LoadBaseData(int calendarId, DateTime date, int requestorId)
        {
            Timeframes = await TDArchiveData.Timeframes_ListForCalendar(calendarId, date, 0, 5000, requestorId);
            TeacherData = await SelteRia.Business.DailyOrganiser.BundleData.GetBaseTeacherDOData_ForDate(calendarId, date, requestorId);
            EmergencyTeacherData = await SelteRia.Business.DailyOrganiser.BundleData.GetBaseEmergencyTeacherDOData_ForDate(calendarId, date, requestorId);

            BaseData = await TDArchiveData.GetBaseArchiveData(calendarId, date, requestorId);
            TeacherArchiveData = await TDArchiveData.GetBaseTeacherArchiveData(calendarId, date, requestorId);

            RoomData = await SelteRia.Business.DailyOrganiser.BundleData.GetBaseRoomDOData_ForDate(calendarId, date, requestorId);
            TeacherList = await SelteRia.Business.DailyOrganiser.TeacherDetailsData.GetTeacherDetails_List(calendarId, date, requestorId, 0, 5000);

            StudentData = await SelteRia.Business.DailyOrganiser.BundleData.GetBaseStudentDOData_ForDate(calendarId, date, requestorId);
            StudentsList = await TDArchiveData.Students_ListForCalendar(calendarId, date, requestorId);
            ReasonData = await SelteRia.Business.DailyOrganiser.BundleData.GetBaseReasonData(calendarId, date, requestorId);
            CalActivities = await SelteRia.Business.DailyOrganiser.BundleData.GetCalendarActivityData_ForDate(calendarId, date, requestorId);

            EmergencyTeacherList = await SelteRia.Business.DailyOrganiser.EmergencyTeacherData.GetEmergencyTeacher_List(calendarId, date, requestorId);
        }
        private static Archive_Day GetDay(int id)
        {
            // Opens its own primary-connection context, which is disposed when the method returns.
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary, false, false))
            {
                // Returns the first day whose ID matches, or null if none does.
                return db.Archive_Days.Where(da => da.ID == id).FirstOrDefault();
            }
        }

        /// <summary>
        /// Builds a pair of labels for the given timeframes, with runs of three or more consecutive
        /// Orders shown as "first - last". Shorter runs are listed one by one. For example, Orders
        /// 1,2,3,5,7,8 give "P1 - P3, P5, P7, P8" in the code form. The label comes from
        /// YardDutySession if set, else Period, else an empty string.
        /// </summary>
        public static Tuple<string,string> ProcessTimeframesCollection(IEnumerable <TimeframeArchive> timeframes, IEnumerable<TimeframeArchive> allTimeframes, bool isActivity)
        {
            string timeframesString = string.Empty;
            string timeframesAbbrString = string.Empty;
            TimeframeArchive lastTimeframe = null;
            TimeframeArchive bridgeFrom = null;

            // Sorting first makes "consecutive" mean adjacent Order values. ToList fixes the
            // sequence so the later Count and IndexOf calls see the sorted list.
            timeframes = timeframes.OrderBy(p => p.Order).ToList();
            // Compares counts only, not which items they are. For activities, only timeframes that
            // have a Period count toward "All". Two empty inputs also give "All".
            if (timeframes.Count() == allTimeframes.Count() || (isActivity && timeframes.Count() == allTimeframes.Where(p=> p.Period != null).Count()))
            {
                timeframesAbbrString = "All";
                timeframesString = "All";
            }
            else
            {
                // Text for a run is written only when a gap closes it or the list ends. bridgeFrom
                // marks where the current run began and lastTimeframe is the previous item.
                foreach (var timeframe in timeframes)
                {
                    //If we're at the first timeframe on the list, set the current starting point to it
                    if (bridgeFrom == null)
                    {
                        bridgeFrom = timeframe;
                    }
                        
                    //If the current timeframe isn't the next consecutive timeframe
                    else if (timeframe.Order > lastTimeframe.Order + 1)
                    {
                        //If we're not starting a bridge from here
                        if (!ReferenceEquals(bridgeFrom, lastTimeframe))
                        {
                            //If we're only 1 off, just append the lot individually
                            if (bridgeFrom.Order == (lastTimeframe.Order - 1))
                            {
                                timeframesAbbrString = AppendSingle(timeframesAbbrString, bridgeFrom.YardDutySession != null ? bridgeFrom.YardDutySession.Code : bridgeFrom.Period != null ? bridgeFrom.Period.Code : string.Empty);
                                timeframesString = AppendSingle(timeframesString, bridgeFrom.YardDutySession != null ? bridgeFrom.YardDutySession.Name : bridgeFrom.Period != null ? bridgeFrom.Period.Name : string.Empty);
                                timeframesAbbrString = AppendSingle(timeframesAbbrString, lastTimeframe.YardDutySession != null ? lastTimeframe.YardDutySession.Code : lastTimeframe.Period != null ? lastTimeframe.Period.Code : string.Empty);
                                timeframesString = AppendSingle(timeframesString, lastTimeframe.YardDutySession != null ? lastTimeframe.YardDutySession.Name : lastTimeframe.Period != null ? lastTimeframe.Period.Name : string.Empty);
                            }

                            //Otherwise
                            else
                            {
                                //Throw a dash in.
                                timeframesAbbrString = AppendBridge(timeframesAbbrString, bridgeFrom.YardDutySession != null ? bridgeFrom.YardDutySession.Code : bridgeFrom.Period != null ? bridgeFrom.Period.Code : string.Empty, lastTimeframe.YardDutySession != null ? lastTimeframe.YardDutySession.Code : lastTimeframe.Period != null ? lastTimeframe.Period.Code : string.Empty);
                                // Run of three or more, for example Orders 1 to 3 followed by 5,
                                // written as "P1 - P3".
                                timeframesString = AppendBridge(timeframesString, bridgeFrom.YardDutySession != null ? bridgeFrom.YardDutySession.Name : bridgeFrom.Period != null ? bridgeFrom.Period.Name : string.Empty, lastTimeframe.YardDutySession != null ? lastTimeframe.YardDutySession.Name : lastTimeframe.Period != null ? lastTimeframe.Period.Name : string.Empty);
                            }
                        }
                        else
                        {
                            // The run held only the previous item, so it is written on its own.
                            timeframesAbbrString = AppendSingle(timeframesAbbrString, lastTimeframe.YardDutySession != null ? lastTimeframe.YardDutySession.Code : lastTimeframe.Period != null ? lastTimeframe.Period.Code : string.Empty);
                            timeframesString = AppendSingle(timeframesString, lastTimeframe.YardDutySession != null ? lastTimeframe.YardDutySession.Name : lastTimeframe.Period != null ? lastTimeframe.Period.Name : string.Empty);
                        }

                        // The item after the gap starts the next run.
                        bridgeFrom = timeframe;
                    }

                    // On the final item, the still-open run is flushed, because no later gap will
                    // trigger it.
                    if (timeframes.ToList().IndexOf(timeframe) == timeframes.Count() - 1)
                    {
                        if (!ReferenceEquals(bridgeFrom, lastTimeframe) && !ReferenceEquals(bridgeFrom, timeframe))
                        {
                            // bridgeFrom sits before the previous item, so the final run has at
                            // least three members and becomes a range ending at this item.
                            timeframesAbbrString = AppendBridge(timeframesAbbrString, bridgeFrom.YardDutySession != null ? bridgeFrom.YardDutySession.Code : bridgeFrom.Period != null ? bridgeFrom.Period.Code : string.Empty, timeframe.YardDutySession != null ? timeframe.YardDutySession.Code : timeframe.Period != null ? timeframe.Period.Code : string.Empty);
                            timeframesString = AppendBridge(timeframesString, bridgeFrom.YardDutySession != null ? bridgeFrom.YardDutySession.Name : bridgeFrom.Period != null ? bridgeFrom.Period.Name : string.Empty, timeframe.YardDutySession != null ? timeframe.YardDutySession.Name : timeframe.Period != null ? timeframe.Period.Name : string.Empty);
                        }

                        else
                        {
                            // A two-item run ending here: the previous item is written first, and
                            // the final item is added just below. The null check covers a one-item
                            // list, where there is no previous item.
                            if (ReferenceEquals(bridgeFrom, lastTimeframe) && !ReferenceEquals(lastTimeframe, timeframe) && lastTimeframe != null)
                            {
                                timeframesAbbrString = AppendSingle(timeframesAbbrString, lastTimeframe.YardDutySession != null ? lastTimeframe.YardDutySession.Code : lastTimeframe.Period != null ? lastTimeframe.Period.Code : string.Empty);
                                timeframesString = AppendSingle(timeframesString, lastTimeframe.YardDutySession != null ? lastTimeframe.YardDutySession.Name : lastTimeframe.Period != null ? lastTimeframe.Period.Name : string.Empty);
                            }

                            // Reached for a final item that is alone in its run, or is the second
                            // of two.
                            timeframesAbbrString = AppendSingle(timeframesAbbrString, timeframe.YardDutySession != null ? timeframe.YardDutySession.Code : timeframe.Period != null ? timeframe.Period.Code : string.Empty);
                            timeframesString = AppendSingle(timeframesString, timeframe.YardDutySession != null ? timeframe.YardDutySession.Name : timeframe.Period != null ? timeframe.Period.Name : string.Empty);
                        }
                    }

                    // Compared against the next item to detect gaps.
                    lastTimeframe = timeframe;
                }
            }

            // Item1 holds the code form and Item2 the name form.
            return new Tuple<string, string>(timeframesAbbrString, timeframesString);
        }

        private static string AppendSingle(string current, string append)
        {
            // The separator is added only after existing text, so the first entry has no leading
            // comma. An empty label still adds ", " after earlier text.
            return current + (current.Length > 0 ? ", " : "") + append;
        }

        private static string AppendBridge(string current, string append, string append2)
        {
            // Writes a range as "from - to", using the same separator rule as AppendSingle.
            return current + (current.Length > 0 ? ", " : "") + append + " - " + append2;
        }
    }
}
