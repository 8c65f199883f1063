using System;

namespace SelteRia.Business
{
    /// <summary>
    /// The edit stamp PersonData puts on the address, number and e-mail rows it saves.
    /// </summary>
    internal static class EditTimeExtensions
    {
        /// <summary>
        /// Stamps the row with the editor and the time of the edit (EditedBy/EditedOn); a row not
        /// saved yet (ID 0) gets the same creator stamp (CreatedBy/CreatedOn).
        /// </summary>
        public static T WithEditTime<T>(this T row, int userId) where T : class
        {
            var now = ZenvaFen.DatesAndTimes.Now;
            var type = typeof(T);
            if (Equals(type.GetProperty("ID")?.GetValue(row), 0))
            {
                type.GetProperty("CreatedOn")?.SetValue(row, now);
                type.GetProperty("CreatedBy")?.SetValue(row, userId);
            }
            type.GetProperty("EditedOn")?.SetValue(row, now);
            type.GetProperty("EditedBy")?.SetValue(row, userId);
            return row;
        }
    }
}
