/*
 * Converts class and roll class code pairs between this shape and DO_UnsupervisedClass database
 * objects. Reading keeps the stored Order and gives each item a fresh ID. Writing stamps the
 * calendar, user and current time, and the list overload renumbers Order from 1 in input order,
 * discarding incoming values. ClassGroupRowID is not set or read by these methods.
 */
using SelteRia.DBData.Primary.Model;
using ZenvaFen;

namespace SelteRia.Model.IOMapping
{

    public class UnsupervisedClass
    {
        public Guid ID { get; set; }
        public string ClassCode { get; set; }
        public string RollClassCode { get; set; }
        public int? Order { get; set; }
        public string? ClassGroupRowID { get; set; }
        public static UnsupervisedClass Map(DO_UnsupervisedClass data)
        {
            // ID is new on every call, so mapping the same record twice gives two different IDs,
            // and ClassGroupRowID stays null.
            return new UnsupervisedClass() { ID = Guid.NewGuid(), ClassCode = data.ClassCode, RollClassCode = data.RollClassCode, Order = data.Order };
        }

        public static IEnumerable<UnsupervisedClass> Map(IEnumerable<DO_UnsupervisedClass> data)
        {
            List<UnsupervisedClass> list = new List<UnsupervisedClass>();
            foreach (DO_UnsupervisedClass dO_UnsupervisedClass in data)
            {
                list.Add(Map(dO_UnsupervisedClass));
            }
            return list;
        }

        public static DO_UnsupervisedClass Map(UnsupervisedClass data, int calendarId, int userId)
        {
            // A null Order becomes 0. The list overload never passes null, because it assigns
            // Order first.
            return new DO_UnsupervisedClass() { CalendarID = calendarId, ClassCode = data.ClassCode, RollClassCode = data.RollClassCode, Order = data.Order ?? 0, CreatedBy = userId, CreatedOn = DatesAndTimes.Now, EditedBy = userId, EditedOn = DatesAndTimes.Now };
        }

        public static IEnumerable<DO_UnsupervisedClass> Map(IEnumerable<UnsupervisedClass> data, int calendarId, int userId)
        {
            int count = 1;
            List<DO_UnsupervisedClass> list = new List<DO_UnsupervisedClass>();
            foreach (UnsupervisedClass dO_UnsupervisedClass in data)
            {
                dO_UnsupervisedClass.Order = count++;
                list.Add(Map(dO_UnsupervisedClass, calendarId, userId));
            }
            return list;
        }
    }
}
