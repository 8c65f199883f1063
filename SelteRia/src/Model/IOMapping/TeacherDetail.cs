/*
 * Converts teacher records between an import shape and database objects. In the import shape,
 * limits and the uncounted share are whole percentages and -1 means no limit; the database objects
 * hold fractions and nulls instead. On the way in, the list Map finds each teacher's archive entry
 * by code and numbers Order from 1 in input order. For each item it then builds a Teacher with a
 * new Person tied to the school, filling names and any missing contact fields from the archive. On
 * the way out, Daily TeacherDetail items are projected one by one, scaling fractions back to
 * percentages.
 */
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Daily;
using ZenvaFen;

namespace SelteRia.Model.IOMapping
{
    using Teacher = SelteRia.DBData.Primary.Model.Teacher;
    using EmailAddress = SelteRia.DBData.Primary.Model.EmailAddress;
   

    public class TeacherDetail
    {
        public Guid ID { get; set; }
        public string Code { get; set; }
        public bool Eligible { get; set; }
        public int Priority { get; set; }
        public int Uncounted { get; set; }
        public int CycleLimit { get; set; }
        public int OverallLimit { get; set; }
        public string Phone { get; set; }
        public string Mobile { get; set; }
        public string OtherPhone { get; set; }
        public int? Order { get; set; }
        public string Email { get; set; }

        /// <summary>
        /// Builds a new Teacher and Person for one input row. Percentages are divided by 100, so
        /// CycleLimit 150 becomes 1.5 and Uncounted 25 becomes 0.25, while a -1 limit becomes null.
        /// Without an archive entry, the name fields and title are empty strings.
        /// </summary>
        public static DO_TeacherDetail Map(TeacherDetail data, Daily_TeacherArchive teacherArchive, int schoolId, int calendarId, int userId)
        {
            int percentileInt = 100;
            DO_TeacherDetail dO_TeacherDetail = new() { CalendarID = calendarId, SchoolID = schoolId, Teacher = new Teacher() { Code = data.Code, Key = Guid.NewGuid(), Eligible = data.Eligible, Priority = data.Priority, Uncounted = Convert.ToDecimal(data.Uncounted) / 100, CycleLimit = data.CycleLimit == -1 ? null : Convert.ToDecimal(data.CycleLimit) / percentileInt, OverallLimit = data.OverallLimit == -1 ? null : Convert.ToDecimal(data.OverallLimit) / percentileInt, Person = new Person() { FirstName = teacherArchive?.FirstName ?? string.Empty, MiddleName = teacherArchive?.MiddleName ?? string.Empty, LastName = teacherArchive?.LastName ?? string.Empty, Title = teacherArchive?.Salutation ?? string.Empty, Gender = "N", CreatedOn = DatesAndTimes.Now, CreatedBy = userId, EditedOn = DatesAndTimes.Now, EditedBy = userId, SchoolPeople = new List<SchoolPerson>(1) { new SchoolPerson() { SchoolID = schoolId } }, PersonNumbers = new List<PersonNumber>(), PersonEmailAddresses = new List<PersonEmailAddress>() }, CreatedOn = DatesAndTimes.Now, CreatedBy = userId, EditedOn = DatesAndTimes.Now, EditedBy = userId }, Order = data.Order ?? 0, CreatedBy = userId, CreatedOn = DatesAndTimes.Now, EditedBy = userId, EditedOn = DatesAndTimes.Now };
            // The input value wins, and the archive is used only when the input field is null; the
            // result is written back onto data. An empty string is kept and then skipped below, so
            // it does not fall back to the archive.
            data.Phone = data?.Phone ?? teacherArchive?.Phone;
            // Phone, mobile and other phone each become a separate PersonNumber, in that order,
            // and only when non-empty.
            if (data.Phone != null && data.Phone.Length > 0)
            {
                dO_TeacherDetail.Teacher.Person.PersonNumbers.Add(new PersonNumber() { Number = new Number() { PhoneNumber = data.Phone, CreatedOn = DatesAndTimes.Now, CreatedBy = userId, EditedOn = DatesAndTimes.Now, EditedBy = userId } });
            }
            data.Mobile = data?.Mobile ?? teacherArchive?.Mobile;
            if (data.Mobile != null && data.Mobile.Length > 0)
            {
                dO_TeacherDetail.Teacher.Person.PersonNumbers.Add(new PersonNumber() { Number = new Number() { PhoneNumber = data.Mobile, CreatedOn = DatesAndTimes.Now, CreatedBy = userId, EditedOn = DatesAndTimes.Now, EditedBy = userId } });
            }
            data.OtherPhone = data?.OtherPhone ?? teacherArchive?.OtherPhone;
            if (data.OtherPhone != null && data.OtherPhone.Length > 0)
            {
                dO_TeacherDetail.Teacher.Person.PersonNumbers.Add(new PersonNumber() { Number = new Number() { PhoneNumber = data.OtherPhone, CreatedOn = DatesAndTimes.Now, CreatedBy = userId, EditedOn = DatesAndTimes.Now, EditedBy = userId } });
            }
            data.Email = data?.Email ?? teacherArchive?.Email;
            if (data.Email != null && data.Email.Length > 0)
            {
                // The one email found is added as the person's primary address.
                dO_TeacherDetail.Teacher.Person.PersonEmailAddresses.Add(new PersonEmailAddress() { EmailAddress = new EmailAddress() { Address = data.Email, Primary = true, CreatedOn = DatesAndTimes.Now, CreatedBy = userId, EditedOn = DatesAndTimes.Now, EditedBy = userId } });
            }
            return dO_TeacherDetail;
        }

        /// <summary>
        /// Converts back to whole percentages, clamped to the int range: 0.25 becomes 25. A null
        /// limit comes out as -1, so a round trip keeps "no limit".
        /// </summary>
        public static TeacherDetail Map(SelteRia.Model.Daily.TeacherDetail data)
        {
            // The cast truncates toward zero, so 0.255 becomes 25. Each call makes a new ID, so
            // IDs do not carry over between exports.
            return new TeacherDetail() { ID = System.Guid.NewGuid(), Code = data.Code, CycleLimit = data.CycleLimit == null ? -1 : (int)Math.Min(Math.Max((decimal)data.CycleLimit * 100, int.MinValue), int.MaxValue), Eligible = data.Eligible, Mobile = data.Mobile, Order = data.Order, OtherPhone = data.OtherPhone, OverallLimit = data.OverallLimit == null ? -1 : (int)Math.Min(Math.Max((decimal)data.OverallLimit * 100, int.MinValue), int.MaxValue), Phone = data.Phone, Priority = data.Priority, Uncounted = (int)Math.Min(Math.Max(data.Uncounted * 100, int.MinValue), int.MaxValue) };
        }

        /// <summary>
        /// Each incoming Order is overwritten with its 1-based position, which changes the input
        /// objects as well as the output.
        /// </summary>
        public static IEnumerable<DO_TeacherDetail> Map(IEnumerable<TeacherDetail> data, IEnumerable<Daily_TeacherArchive> teacherArchives, int schoolId, int calendarId, int userId)
        {
            int count = 1;
            List<DO_TeacherDetail> list = new List<DO_TeacherDetail>();
            Daily_TeacherArchive teacherArchive;
            foreach (TeacherDetail teacherDetail in data)
            {
                // Codes match ignoring case. With duplicates the first archive entry wins, and
                // with no match the archive is null. A null Code on either side throws here. The
                // search scans all archives for each teacher.
                teacherArchive = teacherArchives.Where(p => p.Code.ToUpper().Equals(teacherDetail.Code.ToUpper())).FirstOrDefault();
                teacherDetail.Order = count++;
                list.Add(Map(teacherDetail, teacherArchive, schoolId, calendarId, userId));
            }
            return list;
        }

        public static IEnumerable<TeacherDetail> Map(IEnumerable<SelteRia.Model.Daily.TeacherDetail> data)
        {
            List<TeacherDetail> list = new List<TeacherDetail>();
            // Keeps input order, and an empty input gives an empty list.
            foreach (SelteRia.Model.Daily.TeacherDetail _teacherDetail in data)
                list.Add(Map(_teacherDetail));
            return list;
        }
    }
}
