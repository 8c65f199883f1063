/*
 * Builds the archiving recommendation. Two global settings are read once, when the type is first
 * used, and fill the retention figures in its HTML summary. A school counts as recommended only
 * while it has no "EnableCustomAzureStorage" setting whose value is "true" in any letter case.
 */
using System;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Business;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using Nito.AsyncEx.Synchronous;
using ZenvaFen;

namespace SelteRia.Recommendations
{
    public class ArchivingRecommendation : BaseRecommendation
    {
        /// <summary>
        /// These fields are static readonly, so both values are read once per process by blocking
        /// on the async settings call. A changed setting shows only after a restart. The numbers
        /// passed in are the fallbacks, 90 days and 12 months. WaitAndUnwrapException rethrows the
        /// task's own exception, which then surfaces as a type initialization failure.
        /// </summary>
        static readonly int _archiveDays = SettingsData.GetGlobalSetting("LogArchiveDays", 90).WaitAndUnwrapException();
        static readonly int _archiveLogMonths = SettingsData.GetGlobalSetting("LogArchiveCleanupMonths", 12).WaitAndUnwrapException();
        public override string GetTitle() => "Archiving Recommendation";
        public override string GetDescription() => 
            "Improve your data auditing by setting up your own storage for log archives";
        public override string GetSummary() =>
            ($@"
                <p>
                    The Northbeam cloud software logs the changes
                    made to your data automatically for you every time a change
                    is made. After {_archiveDays} days we archive these logs and
                    store them for you for an additional {_archiveLogMonths}
                    months, after this they are purged. In order to retain them
                    for longer than this you can setup your own storage account.
                </p>
                <p>
                    For more information on how to configure your own archive
                    storage go to
                    <a href=""./Interface/Settings?tab=tabStorage"">
                        this screen</a>.
                </p>
            ")
                .Replace("\r", "")
                .Replace("\n", " ");

        public async override Task<bool> GetIsRecommended(TDSContext db, int schoolId)
        {
            return !await db.NVPs.AnyAsync(a => 
                a.SchoolID == schoolId &&
                a.Name == "EnableCustomAzureStorage" &&
                a.Value.ToLower() == "true");
        }
    }
}
