/*
 * Flags schools with a published timetable, stored as an Archive_TDs row, that started more than
 * 366 days ago. The summary is a verbatim string flattened to one line.
 */
using System;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Recommendations
{
    public class OldTimetableRecommendation : BaseRecommendation
    {
        public override string GetTitle() => "Old Timetable Recommendation";
        public override string GetDescription() => 
            "Make it easier to keep track of your important timetable data by removing any old and unused published timetables";
        /// <summary>
        /// The verbatim string keeps its source newlines and indentation. The Replace calls strip
        /// carriage returns and turn line feeds into spaces.
        /// </summary>
        public override string GetSummary() =>
            @"
                <p>
                    Web Daily Organiser, the Staff and Student Access portals
                    and LISS integration require published timetables in order
                    to operate correctly, make sure that the right data is being
                    used by removing any old and unused timetables from your
                    published timetables list.
                </p>
                <p>
                    To review your list of published timetables and remove any
                    old and unused ones go to
                    <a href=""./Interface/PublishedTimetables"">
                        this screen</a>.
                </p>
            "
            .Replace("\r", "")
            .Replace("\n", " ");

        public async override Task<bool> GetIsRecommended(TDSContext db, int schoolId)
        {
            // The age test uses StartDate, so a timetable that started 400 days ago counts however
            // long it ran, while one that started 300 days ago does not. One matching row is
            // enough.
            var minDate = DatesAndTimes.Now.AddDays(-366);
            return await db.Archive_TDs.AnyAsync(a => a.SchoolID == schoolId && a.StartDate < minDate);
        }
    }
}
