/*
 * Maps year levels between the transfer shape (a Guid and a code) and TT_YearLevel rows, one
 * record at a time or for a whole sequence. On import the Guid becomes the row's Key, and the file
 * and user IDs fill the row's file link and both audit users.
 */
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Model.IOMapping
{
    public class YearLevel
    {
        public Guid YearLevelID { get; set; }
        public string Code { get; set; }

        /// <summary>
        /// Reads DatesAndTimes.Now twice, so CreatedOn and EditedOn may differ by a tick.
        /// </summary>
        public static TT_YearLevel ImportYearLevel(YearLevel data, int fileId, int userId)
        {
            return new TT_YearLevel
            {
                Key = data.YearLevelID,
                TT_FileID = fileId,
                Code = data.Code,
                CreatedBy = userId,
                CreatedOn = DatesAndTimes.Now,
                EditedBy = userId,
                EditedOn = DatesAndTimes.Now,
            };
        }

        /// <summary>
        /// Builds the whole list at once, so the source is enumerated right away and only once; a
        /// null sequence throws.
        /// </summary>
        public static IEnumerable<TT_YearLevel> ImportYearLevels(IEnumerable<YearLevel> data, int fileId, int userId)
        {
            List<TT_YearLevel> results = new();

            foreach (YearLevel d in data)
            {
                results.Add(ImportYearLevel(d, fileId, userId));
            }

            return results;
        }

        public static YearLevel ExportYearLevel(TT_YearLevel data)
        {
            return new YearLevel
            {
                YearLevelID = data.Key,
                Code = data.Code,
            };
        }

        /// <summary>
        /// Export keeps only Key and Code; the file link and audit fields are dropped.
        /// </summary>
        public static IEnumerable<YearLevel> ExportYearLevels(IEnumerable<TT_YearLevel> data)
        {
            List<YearLevel> results = new();

            foreach (TT_YearLevel d in data)
            {
                results.Add(ExportYearLevel(d));
            }

            return results;
        }
    }
}
