/*
 * Builds a CSV text listing room replacements. One LINQ query joins room availabilities to their
 * replacement rooms, the timetabled and assigned rooms, timeframes, timetable entries, classes,
 * courses, class groups, and optionally roll classes and teachers, sorted by timeframe order. A
 * header line is then followed by one quoted row per query result.
 */
using System;
using System.Linq;
using System.Text;

namespace SelteRia.Business
{
    public partial class GeneralAccess
    {
		private static string GetNRoomCh(int calenderID, DateTime date, int archiveId, int requestorId)
        {
            var sb = new StringBuilder(); 
			// Inner joins drop any availability that lacks a match. A class with several courses
			// yields one row per course. Timetable entries match on period and timetabled room,
			// with null IDs compared as 0.
			var roomChanges = from p in RoomData.RoomAvailabilities
								join q in RoomData.RoomReplacements on p.ID equals q.RoomAvailabilityID
								join r in BaseData.Rooms on p.RoomCode equals r.Code
								join s in BaseData.Rooms on q.ReplacementRoomCode equals s.Code
								join t in Timeframes on p.TimeframeOrderNo equals t.Order
								join v in BaseData.Timetables on new { P1 = t.PeriodId ?? 0, P2 = r.ID } equals new { P1 = v.PeriodID , P2 = v.RoomID ?? 0}
								join w in BaseData.Classes on v.ClassID equals w.ID
								join co in BaseData.Courses on w.ID equals co.ClassID
								join cg in BaseData.ClassGroups on co.ClassGroupID equals cg.ID
								join rc in BaseData.RollClasses on cg.RollClassID equals rc.ID into rollClassMatches
								from rc in rollClassMatches.DefaultIfEmpty()
								join x in TeacherList on v.TeacherID equals x.ArchiveTeacherID into teacherDetails
								from x in teacherDetails.DefaultIfEmpty()
								orderby t.Order
								select new {TimeTabledRoom = r, AssignedRoom = s, TimeFrame = t, Classes = w, Teachers = x, RollClass = rc};

            sb.Append("\"Room Code New\",\"Period No\",\"Teacher Code\",\"Room Code\", \"Roll Class Code\"," + "\"Class Code\"");
            sb.Append("\n"); 

            foreach (var rl in roomChanges)
            {
                sb.Append(AddDoubleQuote(rl.AssignedRoom.Code) + "," +
					AddDoubleQuote(rl.TimeFrame.Period.Code) + ","+
                 AddDoubleQuote(rl.Teachers != null ? rl.Teachers.Code : string.Empty) + "," +
                 AddDoubleQuote(rl.TimeTabledRoom.Code)  + "," +
                 AddDoubleQuote(rl.RollClass != null ? rl.RollClass.Code : string.Empty) + "," +
                 AddDoubleQuote(rl.Classes.Code));
                // Each row ends with a bare line feed, matching the header line.
                sb.Append("\n"); 
            }

            return sb.ToString();
        }
    }
}
