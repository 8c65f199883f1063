/*
 * Builds flat export rows from archived timetable data: teacher meetings by day and period, the
 * day and period grid, pupils, roll classes, rooms and room replacements. Each method returns a
 * deferred LINQ query of anonymous objects as a non-generic IEnumerable, so nothing runs until a
 * caller enumerates it. The methods share no state and can be called in any order.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using Microsoft.VisualBasic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

using System.IO.Compression;
using System.Linq;
using System.Text.Json;
using SelteRia.Model.Daily;
using SelteRia.Model.TDArchive;

namespace SelteRia.Business
{
    public partial class SystemIO
    {
		/// <summary>
		/// All joins are inner, so a meeting drops out if it lacks a teacher link, an allocation, a
		/// period, a day or a teacher in teacherList. A meeting allocated to two periods for one
		/// teacher yields two rows. The date parameter is not read.
		/// </summary>
		private static System.Collections.IEnumerable GetV8NMeeting(DateTime date, BaseArchiveData baseData, BaseTeacherArchiveData baseTcData, IEnumerable<SelteRia.Model.Daily.TeacherDetail> teacherList)
		{
			return from a in baseData.Meetings
							 join b in baseTcData.TeacherMeetings on a.ID equals b.MeetingID
							 join c in baseData.MeetingAllocations on a.ID equals c.MeetingID
							join d in baseData.Periods on c.PeriodID equals d.ID
							join e in baseData.Days on d.DayID equals e.ID
							join f in teacherList on b.TeacherID equals f.ArchiveTeacherID
							 select new
							 {
								Teacher = f.Code,
								DayName = e.Name,
								DayOrder = e.Order,
								PeriodOrder = d.Order,
								Duration = a.Load * 10
					};
		}

		/// <summary>
		/// Rows are sorted by day order and then by period order within the day; a period whose
		/// DayID matches no day is left out.
		/// </summary>
		private static System.Collections.IEnumerable GetV8NParamTT(BaseArchiveData baseData)
		{
			return from a in baseData.Days
				join b in baseData.Periods on a.ID equals b.DayID
				orderby a.Order, b.Order
				select new
				{
					Day = a.Order,
					PeriodName = b.Name,
					PeriodCode = b.Code
				};
		}

		private static System.Collections.IEnumerable GetV8NPupils(IEnumerable<TDS_StudentsArchive> studentList)
		{
			return from a in studentList
							orderby a.Order
							select new
							{
								// Family and first name are joined by one space, so "Smith" and
								// "Ann" give "Smith Ann".
								UniqueID = a.FamilyName + ' ' + a.FirstName,
								V8NCode = a.Code,
								Gender = a.Gender,
								House = a.House,
								HomeGroup = a.HomeGroup,
								YearLevel = a.YearLevel,
								RollClass = a.RollClass,
								SurName = a.FamilyName,
								GivenNames = a.FirstName,
								PreferredName = a.MiddleName
							};
		}

		/// <summary>
		/// Roll classes come out in their Order sequence, with only code and name.
		/// </summary>
		private static System.Collections.IEnumerable GetV8NRClassCF(BaseArchiveData baseData)
		{
			return from a in baseData.RollClasses
							orderby a.Order
							select new
							{
								Code = a.Code,
								Name = a.Name,
							};
		}

		/// <summary>
		/// Rooms come out in their Order sequence.
		/// </summary>
		private static System.Collections.IEnumerable GetV8NRoomCF(BaseArchiveData baseData)
		{
			return from a in baseData.Rooms
						   orderby a.Order
						   select new
						   {
							   Code = a.Code,
							   Names = a.Name,
						   };
		}

		private static System.Collections.IEnumerable GetV8NRoomCh(IEnumerable<TimeframeArchive> timeframes, BaseArchiveData baseData, BaseRoomDOData roomDOFData, IEnumerable<TimetableData> timetables)
		{
			// Availabilities are inner-joined to their replacements, then left-joined to
			// timetables on timeframe order and group row, so a replacement with no timetable
			// entry stays and gets empty teacher, roll class and class codes. The later joins to
			// timeframes by Order and to periods by PeriodId are inner joins, which drop rows that
			// match neither.
			return (from a in roomDOFData.RoomAvailabilities
							 join b in roomDOFData.RoomReplacements on a.ID equals b.RoomAvailabilityID
							 select new
							 {
								 TimeframeOrderNo = a.TimeframeOrderNo,
								 GroupRowID = b.GroupRowID,
								 ReplacementRoomCode = b.ReplacementRoomCode,
								 RoomCode = a.RoomCode
							 })
							.GroupJoin(timetables,
								c => new { TimeframeOrderNo = c.TimeframeOrderNo, GroupRowID = c.GroupRowID },
								c2 => new { TimeframeOrderNo = c2.TimeframeOrderNo, GroupRowID = c2.GroupRowID },
								(c, c2) => new { c, c2 })
							.SelectMany(
								x => x.c2.DefaultIfEmpty(),
								(x, c2) => new { x.c, c2 })
							.Join(timeframes, e => e.c.TimeframeOrderNo, c => c.Order,
								(e, c) => new { e, c })
							.Join(baseData.Periods, e=> e.c.PeriodId, d => d.ID, (e3,d) => new
							{
								ReplacementRoomCode = e3.e.c.ReplacementRoomCode,
								PeriodOrder = d.Order,
								TeacherCode = e3.e.c2?.Teacher?.Code ?? "",
								RoomCode = e3.e.c.RoomCode,
								RClassCode = e3.e.c2?.RollClass?.Code ?? "",
								LearnSubjectCode = e3.e.c2?.ClassCode ?? ""
							 });
		}


	}
}
