/*
 * Recommends shorter session timeouts when a school's "SessionTimeOut" setting is above 30. The
 * summary is fixed HTML pointing at the security settings tab.
 */
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Recommendations
{
    public class SessionTimeoutRecommendation : BaseRecommendation
    {
        public override string GetTitle() => "Session Timeout Recommendation";
        public override string GetDescription() => "Improve your security by reducing the length of user session timeouts";
        public override string GetSummary() =>
            "\n                <p>\n                    Session timeouts are an important part of security for\n                    connected systems as they reduce the risk of an unauthorised\n                    person accessing your data. They do this by making sure that\n                    if a user is inactive for a period of time that we re-check\n                    that it's actually them using the system when they become\n                    active again.\n                </p>\n                <p>\n                    For more information on why session timeouts are valuable to\n                    your school read \n                    <a target=\"_blank\"\n                       href=\"https://auth0.com/blog/balance-user-experience-and-security-to-retain-customers/\">\n                        this\n                    </a>\n                     from auth0.\n                </p>\n                <p>\n                    To configure session timeouts for your school go to\n                    <a href=\"./Interface/Settings?tab=tabSecurity\">\n                        this screen</a>.\n                </p>\n            ".Replace("\r", "").Replace("\n", " ");
        public async override Task<bool> GetIsRecommended(TDSContext db, int schoolId)
        {
            // Matching rows are loaded and the first one kept, so if several exist, the one that
            // wins depends on the database's order. With no row, the value falls back to 30.
            int config = (await db.NVPs
                .Where(a => a.SchoolID == schoolId
                    && a.Name == "SessionTimeOut")
                .Select(a => (int?)int.Parse(a.Value)).ToArrayAsync()).FirstOrDefault() ?? 30; // default value
            // The test is strictly greater than 30: a value of 30, including the fallback, is not
            // recommended, while 45 is.
            return config > 30;
        }
    }
}
