/*
 * Flags schools that still hold a Daily Organiser calendar which ended more than 183 days ago,
 * pointing the user to the organiser list to remove it. The title, text and link are fixed.
 */
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Recommendations
{
    public class OldDailyOrganiserRecommendation : BaseRecommendation
    {
        public override string GetTitle() => "Old Daily Organiser Recommendation";
        public override string GetDescription() => "Make it easier to keep track of your important Daily Organiser data by removing any old and unused Daily Organisers";
        public override string GetSummary() =>
            "\n                <p>\n                    Web Daily Organiser data is used to decide what is displayed\n                    in the Staff and Student Access portals as well as what we\n                    transmit in your LISS integrations. Make sure that the right\n                    data is being used by removing any old and unused\n                    Daily Organisers from your Daily Organisers list.\n                </p>\n                <p>\n                    To review your list of Daily Organisers and remove any\n                    old and unused ones go to\n                    <a href=\"./Interface/Organisers\">\n                        this screen</a>.\n                </p>\n            ".Replace("\r", "").Replace("\n", " ");
        public async override Task<bool> GetIsRecommended(TDSContext db, int schoolId)
        {
            // The cutoff is computed once before the query, so the database compares each EndDate
            // against a single value. A calendar that ended 200 days ago falls before the cutoff
            // and triggers the recommendation; one that ended 100 days ago does not.
            var minDate = DatesAndTimes.Now.AddDays(-183);
            return await db.DO_Calendars.AnyAsync(a => a.SchoolID == schoolId && a.EndDate < minDate);
        }
    }
}
