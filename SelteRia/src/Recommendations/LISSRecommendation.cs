/*
 * Suggests turning on LISS. A school is recommended while no LISSConsumptions row carries its
 * SchoolID, and the summary is a fixed HTML block flattened to one line.
 */
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Recommendations
{
    public class LISSRecommendation : BaseRecommendation
    {
        public override string GetTitle() => "LISS Recommendation";
        public override string GetDescription() => "Reduce complexity in sharing data within your school by turning on LISS";
        /// <summary>
        /// Carriage returns are dropped and line feeds become spaces, so the HTML lands on one
        /// line. The indentation runs stay as repeated spaces, which HTML rendering collapses
        /// inside the paragraphs.
        /// </summary>
        public override string GetSummary() =>
            "\n                <p>\n                    The Lightweight Interoperability Standard for Schools (LISS) is\n                    a technology that enables seamless data exchange between school \n                    administration and timetabling systems. By facilitating direct \n                    data sharing, LISS simplifies information management within a school \n                    and reduces the effort needed to ensure all systems have access to accurate, \n                    up-to-date information.\n                </p>\n                <p>\n                    To learn more about the benefits of LISS for your school, read\n                    <a target=\"_blank\"\n                       href=\"https://liss.net.au/docs/about\">\n                        this\n                    </a>\n                     resource from the LISS organisation.\n                </p>\n                <p>\n                    To configure LISS for your school go to\n                    <a href=\"./Interface/Integrations\">\n                        this screen</a>.\n                </p>\n            ".Replace("\r", "").Replace("\n", " ");
        public async override Task<bool> GetIsRecommended(TDSContext db, int schoolId)
        {
            // One row of any kind clears the recommendation. AnyAsync asks the database only
            // whether such a row exists, without loading it.
            return !await db.LISSConsumptions.AnyAsync(a => a.SchoolID == schoolId);
        }
    }
}
