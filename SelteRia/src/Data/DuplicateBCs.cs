/*
 * Simple holder classes that pair two entities read together: a SystemLog with its subtype row, or
 * a Person with its Student, Teacher or User.
 */
namespace SelteRia.Data
{
    public class RoomLogDataSet
    {
        public DBData.Primary.Model.SystemLog_Room Room { get; set; }

        public DBData.Primary.Model.SystemLog Log { get; set; }
    }

    /// <summary>
    /// Classes without an access modifier are internal and usable only inside this assembly.
    /// </summary>
    class StudentDataSet
    {
        public DBData.Primary.Model.Student Student { get; set; }

        public DBData.Primary.Model.Person Person { get; set; }
    }

    class StudentLogDataSet
    {
        public DBData.Primary.Model.SystemLog_Student Student { get; set; }

        public DBData.Primary.Model.SystemLog Log { get; set; }
    }

    public class SubjectLogDataSet
    {
        public DBData.Primary.Model.SystemLog_Subject Subject { get; set; }

        public DBData.Primary.Model.SystemLog Log { get; set; }
    }

    class TeacherDataSet
    {
        public DBData.Primary.Model.Teacher Teacher { get; set; }

        public DBData.Primary.Model.Person Person { get; set; }
    }

    class TeacherLogDataSet
    {
        public DBData.Primary.Model.SystemLog_Teacher Teacher { get; set; }

        public DBData.Primary.Model.SystemLog Log { get; set; }
    }

    public class UserDataSet
    {
        public DBData.Primary.Model.Person Person { get; set; }

        public DBData.Primary.Model.User User { get; set; }
    }

    public class UserLogDataSet
    {
        public DBData.Primary.Model.SystemLog_User User { get; set; }

        public DBData.Primary.Model.SystemLog Log { get; set; }
    }
}
