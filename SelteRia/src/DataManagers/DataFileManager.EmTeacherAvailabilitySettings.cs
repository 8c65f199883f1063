/*
 * Imports daily-organiser data for one calendar: emergency teacher availability and organiser
 * settings. The availability method flattens each import date's regular and yard-duty availability
 * entries into one set. It drops entries outside the calendar's start and end dates and matches
 * the rest against stored rows by teacher, date and timeframe. It then deletes stored rows with no
 * match and adds rows that are new. The settings method removes and saves away every stored
 * setting of the calendar before adding one new setting per import item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.Business;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Business.DailyOrganiser;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model.Daily;
using SelteRia.Model.IOMapping;

namespace SelteRia.DataManagers
{
    /// <summary>
    /// This class serves as a base for any specific file management operations.
    /// It should follow this naming convention: 
    /// <Type Name>FileManager - e.g. ExportFileManager
    /// </summary>
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T>
        where T : Model.DataFile
        where U : DataFileReaderWriter
    {
        #region Daily Organiser


        /// <summary>
        /// The Guid lookup maps import teacher identifiers to database ids. Entries whose teacher
        /// is absent from it, or whose TimeframeOrderNo is null, are dropped. calendarId must name
        /// an existing calendar, because FirstAsync throws otherwise.
        /// </summary>
        protected async Task ProcessImportEmTeachersAvailablility(IEnumerable<Daily_Date> importDates,
            Dictionary<Guid, int> emTeacherIdLookup, int calendarId)
        {
            // Each entry's date is found by searching importDates again for the first date whose
            // list contains that entry, and is then read as an OLE Automation date. Union removes
            // entries that are equal in all four fields, so an identical entry in both lists
            // counts once, while entries that differ only in the Available flag both remain.
            var importData = importDates
                .Where(d => d.EmergencyTeacherAvailables != null)
                .SelectMany(b => b.EmergencyTeacherAvailables)
                .Where(a => a.TimeframeOrderNo.HasValue && emTeacherIdLookup.ContainsKey(a.EmergencyTeacherID))
                .Select(a => new
                {
                    //Date must fall within calendar date range
                    Date = DateTime.FromOADate(
                        importDates.Where(c => c.EmergencyTeacherAvailables != null && c.EmergencyTeacherAvailables.Contains(a))
                            .Select(c => c.Date)
                            .First()),
                    a.EmergencyTeacherID,
                    a.Available,
                    a.TimeframeOrderNo
                })
                .Union(importDates
                    .Where(d => d.EmergencyTeacherYardDutyAvailables != null)
                    .SelectMany(b => b.EmergencyTeacherYardDutyAvailables)
                    .Where(a => a.TimeframeOrderNo.HasValue && emTeacherIdLookup.ContainsKey(a.EmergencyTeacherID))
                    .Select(a => new
                    {
                        //Date must fall within calendar date range
                        Date = DateTime.FromOADate(
                            importDates.Where(c => c.EmergencyTeacherYardDutyAvailables != null && c.EmergencyTeacherYardDutyAvailables.Contains(a))
                                .Select(c => c.Date)
                                .First()),
                        a.EmergencyTeacherID,
                        a.Available,
                        a.TimeframeOrderNo
                    }))
                .ToArray();

            //Get existing Emeregency Teacher Availablilities
            var result = Array.Empty<Model.Daily.EmergencyTeacherAvailability>();
            // These are filled inside the context but used after it is disposed, so the delete and
            // insert calls below run outside it.
            var deleteResult = Array.Empty<int>();
            using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                //Get Calendar information
                var calendar = await db.DO_Calendars
                    .Where(a => a.Id == calendarId)
                    .FirstAsync();

                //Filter import data using data ranges from calendar
                importData = importData.Where(a =>
                    a.Date.Date >= calendar.StartDate.Date && a.Date.Date <= calendar.EndDate.Date).ToArray();



                // These rows are loaded in full with ToList, so the joins below run in memory
                // against the already filtered importData.
                var existing = db.DO_EmergencyTeacherAvailabilities.Where(p => p.CalendarID.Equals(calendarId))
                    .ToList();

                //Process Existing data and determine what has been updated or added
                var diffQuery = from p in importData //Import data
                                join q in existing //Existing (DO_EmergencyTeacherAvailability)
                                    on new
                                    {
                                        // The indexer cannot throw here, because the first query
                                        // kept only teachers present in the lookup. Only the date
                                        // part is compared, so time of day is ignored. For
                                        // example, an entry whose Guid maps to 7 with timeframe 3
                                        // pairs with a stored row that has EmergencyTeacherID 7,
                                        // the same day and TimeframeOrderNo 3.
                                        p1 = emTeacherIdLookup[p.EmergencyTeacherID],
                                        p2 = p.Date.Date,
                                        p3 = p.TimeframeOrderNo.Value
                                    } equals
                                    new { p1 = q.EmergencyTeacherID, p2 = q.Date.Date, p3 = q.TimeframeOrderNo } into q2
                                from q in q2.DefaultIfEmpty()
                                select new { p, q };

                //Update existing records
                //Check for differences and update those that did have any differences
                foreach (var item in diffQuery.Where(p => p.q != null))
                {
                    // A matched row keeps its Id and takes only the import's availability flag.
                    item.q.IsAvailable = item.p.Available;
                }

                //Existing records that are no longer in the import
                deleteResult = (from p in existing
                                join q in importData
                                    on new { p1 = p.EmergencyTeacherID, p2 = p.Date.Date, p3 = p.TimeframeOrderNo } equals
                                    new
                                    {
                                        // In this reverse join, stored rows with no matching
                                        // import key, or not among the matched rows, have their
                                        // Ids collected for deletion.
                                        p1 = emTeacherIdLookup[q.EmergencyTeacherID],
                                        p2 = q.Date.Date,
                                        p3 = q.TimeframeOrderNo.Value
                                    } into q2
                                from q in q2.DefaultIfEmpty()
                                where q == null || !diffQuery.Where(r => r.q != null).Select(r => r.q).Contains(p)
                                select p.Id).ToArray();

                //Insert non-existing records
                result = diffQuery.Where(p => p.q == null)
                    .Select(p => new Model.Daily.EmergencyTeacherAvailability
                    {
                        CalendarID = calendarId,
                        Date = p.p.Date,
                        EmergencyTeacherID = emTeacherIdLookup[p.p.EmergencyTeacherID],
                        IsAvailable = p.p.Available,
                        TimeframeOrderNo = p.p.TimeframeOrderNo.Value,
                        CreatedBy = UserContext,
                        CreatedOn = ZenvaFen.DatesAndTimes.Now,
                        EditedBy = UserContext,
                        EditedOn = ZenvaFen.DatesAndTimes.Now
                    }).ToArray();
            }

            // Deletion runs before insertion. New rows are only import entries with no stored
            // match, so the two sets do not share keys.
            await EmergencyTeacherAvailableData.DeleteEmergencyTeacherAvailabilities(deleteResult, UserContext);
            await EmergencyTeacherAvailableData.AddEmergencyTeacherAvailabilities(result, calendarId,
                null, null, DataContainer.SchoolID, UserContext);
        }

        protected async Task ProcessImportSettings(int calendarId, IEnumerable<Settings> importData, bool isEmTeacherSettingsIncluded = true)
        {
            //Delete all existing settings for DO calendar
            using(var db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // Every stored setting of the calendar is removed and saved before any new one is
                // added, so an empty importData leaves the calendar with no settings.
                var existing = await db.DO_DOSettings.Where(p => p.CalendarID.Equals(calendarId)).ToArrayAsync();
                if (existing.Any())
                {
                    //Remove any existing
                    db.DO_DOSettings.RemoveRange(existing);
                    await db.SaveChangesAsync();
                }
            }

            // One new setting is created per import item. Each starts from GetNewDOSetting's
            // defaults and is then tied to the current school and the calendar.
            foreach (var setting in importData)
            {
                //Add settings
                var doSetting = DOSettingsData.GetNewDOSetting("New DO Settings", UserContext);
                doSetting.SchoolID = DataContainer.SchoolID;
                doSetting.CalendarID = calendarId;
                
                // When this is false, the four emergency teacher fields keep whatever
                // GetNewDOSetting gave them.
                if (isEmTeacherSettingsIncluded)
                {
                    doSetting.EmergencyTeacherSpareField1 = setting.EmergencyTeacherSpareFieldName1;
                    doSetting.EmergencyTeacherSpareField2 = setting.EmergencyTeacherSpareFieldName2;
                    doSetting.EmergencyTeacherSpareField3 = setting.EmergencyTeacherSpareFieldName3;
                    doSetting.EmergencyTeacherTitle = setting.EmergencyTeacherName;
                }

                // Each setting is added through its own call.
                await DOSettingsData.AddDOSetting(doSetting, DataContainer.SchoolID, UserContext);
            }
        }

        #endregion
    }
}
