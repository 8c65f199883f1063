/*
 * Decides whether a school's password rules look weak by decoding one packed integer setting. The
 * ten-thousands and above give the minimum length, and the remainder is a bit set of character
 * rules. The school is recommended unless all of these hold: the length is at least 8, a number or
 * special character is required, an upper or lower letter is required, and names are excluded.
 */
using System;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;

namespace SelteRia.Recommendations
{
    public class PasswordRecommendation : BaseRecommendation
    {
        public override string GetTitle() => "Password Complexity Recommendation";
        public override string GetDescription() => "Improve your security by increasing password complexity requirements";
        public override string GetSummary() =>
            @"
                <p>
                    Strong passwords are imperative in our modern connected
                    world, with more and more this being online and accessible
                    from anywhere it's important to ensure that your school is
                    using secure passwords, this reduces the risk of bad actors
                    accessing your schools data by making it more difficult to
                    access accounts using brute force attacks.
                </p>
                <p>
                    For more information on why strong passwords are valuable to
                    your school read 
                    <a target=""_blank""
                       href=""https://en.wikipedia.org/wiki/Password_strength"">
                        this
                    </a>
                    from Wikipedia.
                </p>
                <p>
                    To configure password complexity for your school go to
                    <a href=""./Interface/Settings?tab=tabSecurity"">
                        this screen</a>.
                </p>
            "
            .Replace("\r", "")
            .Replace("\n", " ");

        public async override Task<bool> GetIsRecommended(TDSContext db, int schoolId)
        {
            // Every matching row is loaded and the first one kept. With no row, the nullable cast
            // lets the fallback apply. That fallback, 180031, splits into length 18 and raw 31,
            // which passes every check, so such a school is not recommended.
            int config = (await db.NVPs
                .Where(a => a.SchoolID == schoolId
                    && a.Name == "PasswordComplexity")
                .Select(a => (int?)int.Parse(a.Value)).ToArrayAsync()).FirstOrDefault()
                ?? 180031;

                        // Example: 80015 gives a length of 8 and raw 15. Upper, lower, number and
                        // special are set but exclude names is not, so the method returns true.
                        int passwordMinLength = (int)Math.Floor((double)config / 10_000);
            int raw = config - passwordMinLength * 10_000;

            // Each flag is a bit of raw, as Security.TestPasswordComplexityResult reads them:
            // 1 upper, 2 lower, 4 number, 8 special, 16 exclude names. Raw 31 sets them all.
            bool passwordIncludeUpperLetter = (1 & raw) > 0;
            bool passwordIncludeLowerLetter = (2 & raw) > 0;
            bool passwordIncludeNumber = (4 & raw) > 0;
            bool passwordIncludeSpecial = (8 & raw) > 0;
            bool passwordExcludeNames = (16 & raw) > 0;

            return !(
                passwordMinLength >= 8 &&
                (passwordIncludeNumber || passwordIncludeSpecial) &&
                (passwordIncludeUpperLetter || passwordIncludeLowerLetter) &&
                passwordExcludeNames);
        }
    }
}
