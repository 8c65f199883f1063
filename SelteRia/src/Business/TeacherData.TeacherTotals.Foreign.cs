/*
 * Totals a teacher's minutes over a date range from the activity rows returned by a stored
 * procedure. Only rows with Format F are counted. Each adds its whole minutes to NonClassTime when
 * its lowercased code is in cate.NonClassTimeActivities, and otherwise to ClassTime, and also
 * records its real time on the row.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Model;

namespace SelteRia.Business
{
    public partial class TeacherData
    {
        public async Task<TeachResult> GetTeacherTotals(string Teacher, string ccode, DateTime fMonday, DateTime fFriday)
        {
            var retval = new TeachResult() { Total = 0, NonClassTime = 0, YardDuty = 0, Other = 0, Leave = 0, Office = 0, Librarian = 0, Professional = 0, Rostered = 0,Teaching = 0 };

            // Both dates are sent as day, abbreviated month and year text, in the parameter order
            // of the command.
            var reptimes = await BR.SQLBuilder("EXEC uspActivities @DateFrom = ?, @DateTo = ?, @TeacherCode = ?", fMonday.ToString("dd MMM yyyy"), fFriday.ToString("dd MMM yyyy"), Teacher).ReadEntitiesAsync<Activity>();
            foreach (var r in reptimes)
            {
                // A missing Start or End counts as zero, so a row with only an End counts its
                // whole End time.
                var Start = r.Start?.TimeSpan() ?? TimeSpan.Zero;
                var End = r.End?.TimeSpan() ?? TimeSpan.Zero;
                switch (r.Format)
                {
                    case FormatName.F: // The Teacher or Class or Room or YardDuty, will have a class session timetable.
                        if (r.ClassCode == "P5040" && !new[] {"Teaching", "Rostered", "Other" }.Contains(ccode)) // skip VE classes. unless the ClassType is Teacher.
                            break;

                        var diff = End - Start;

                        r.RealTime = diff;
                        r.RealTimeString = diff.ToNice();

                        // The duration is floored to whole minutes, so 52 minutes 30 seconds adds
                        // 52.
                        var num = Math.Floor((End - Start).TotalMinutes);

                        // A null code is compared as an empty string.
                        if (cate.NonClassTimeActivities.Contains(r.Code?.ToLower()??""))
                            retval.NonClassTime += (int)num;
                        else
                        {
                            retval.ClassTime += (int)num;
                            r.ClassTime = (int)num;
                            r.ClassTimeString = diff.ToNice();
                        }

                        break;

                }
            }

            return retval;
        }

    }
}
