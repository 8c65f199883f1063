/*
 * Recommends SSO to a school whose School row still has AuthenticationMode equal to
 * TDS_School.AuthenticationModes.TDS. The summary is fixed HTML linking to two settings tabs.
 */
using Microsoft.EntityFrameworkCore;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Recommendations
{
    public class SSORecommendation : BaseRecommendation
    {
        public override string GetTitle() => "SSO Recommendation";
        public override string GetDescription() => "Improve your security by turning on SSO";
        public override string GetSummary() =>
            @"
                <p>
                    Single Sign On or SSO is a technology that removes the need
                    for your users to remember credentials for multiple computer
                    systems by giving the responsibility of authenticating a
                    user to single authentication server or system. This
                    improves security as it removes one more set of credentials
                    that a user has to manage and remember.
                </p>
                <p>
                    For more information on why SSO is valuable to your security
                    read 
                    <a target=""_blank""
                       href=""https://en.wikipedia.org/wiki/Single_sign-on"">
                        this
                    </a>
                    from Wikipedia.
                </p>
                <p>
                    To configure password complexity for your school go to
                    <a href=""./Interface/Settings?tab=tabSAMLSSO"">
                        this screen
                    </a>
                    for SAML SSO, or
                    <a href=""./Interface/Settings?tab=tabOIDSSO"">
                        this screen
                    </a>
                    for OpenID.
                </p>
            "
            .Replace("\n", "")
            .Replace("\r", "");

        public async override Task<bool> GetIsRecommended(TDSContext db, int schoolId)
        {
            // The enum is cast to int because AuthenticationMode is held as an int. Any other
            // mode, or no School row with this ID, returns false, so an unknown school is never
            // flagged.
            return await db.Schools.AnyAsync(a => a.ID == schoolId && a.AuthenticationMode == (int)Model.TDS_School.AuthenticationModes.TDS);
        }
    }
}
