/*
 * Answers every IDateSource query with an empty collection, a blank DefaultDateItem, or a date
 * taken only from the arguments, without reading the file id.
 */
using System.Collections.Generic;

namespace ZenvaFen.Dependency
{
    /// <summary>
    /// Settable IDate property bag; flags start false and Status null.
    /// </summary>
    public class DefaultDateItem : IDate
    {
        public DateTime Date { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public int Order { get; set; }
        public string Display { get; set; }
        public bool Closure { get; set; }
        public bool Edit { get; set; }
        public bool Set { get; set; }
        public bool Cycle { get; set; }
        public bool Selected { get; set; }
        public int? Status { get; set; }
    }

    public class DefaultDateSource : IDateSource
    {
        #region All
        public async Task<IEnumerable<Dictionary<string, IDate>>> All(long fileId, DateTime? currentDate)
        {
            // An empty array, so callers iterating date groups see nothing.
            return new Dictionary<string, IDate>[]{};
        }
        #endregion

        #region Some
        public async Task<IEnumerable<Dictionary<string, IDate>>> Some(long fileId, DateTime? currentDate)
        {
            return new Dictionary<string, IDate>[]{};
        }
        #endregion

        #region Current
        public async Task<IDate> Current(long fileId, DateTime? currentDate)
        {
            // A fresh item at defaults, e.g. Date is DateTime.MinValue and Name is null.
            return new DefaultDateItem();
        }
        #endregion

        #region Days
        public async Task<IEnumerable<IDay>> Days(long fileId, DateTime? currentDate)
        {
            return new IDay[]{};
        }
        #endregion

        #region Validate
        public async Task<DateTime> Validate(long fileId, DateTime? currentDate, DateTime? date)
        {
            // Returns the requested date unchanged, or today at midnight when it is null;
            // currentDate plays no part.
            return date ?? DateTime.Today;
        }
        #endregion

        #region LinkedStart
        public async Task<DateTime> LinkedStart(long fileId)
        {
            // Always DateTime.MinValue, whatever the file.
            return DateTime.MinValue;
        }
        #endregion

        #region Next
        public async Task<DateTime> Next(long fileId, DateTime currentDate)
        {
            // Returns its input, so stepping forward or back stays on the same date.
            return currentDate;
        }
        #endregion

        #region Previous
        public async Task<DateTime> Previous(long fileId, DateTime currentDate)
        {
            return currentDate;
        }
        #endregion
    }
}
