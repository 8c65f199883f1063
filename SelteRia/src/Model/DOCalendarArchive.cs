/*
 * Builds a serializable snapshot of a calendar database row, layered on the file fields that the
 * base class copies from the calendar's linked file record. When the calendar belongs to an
 * archive group, the constructor opens its own database context to build a display label for the
 * group and to check whether a publish record exists for the calendar; otherwise the label is
 * empty and the publish flag false.
 */
using System;
using System.Runtime.Serialization;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model
{
	[DataContract]
	public class DOCalendarArchive : DOF
	{
		/// <summary>
		/// Source row kept only so HasData can tell an instance built from a row from one made by
		/// the parameterless constructor.
		/// </summary>
		private readonly DO_Calendar calendar;
		public bool HasData => calendar != null;

		[DataMember]
		public int ID { get; protected internal set; }
		[DataMember]
		public int? DOFID { get; set; }
		[DataMember]
		public int SchoolID { get; set; }
		[DataMember]
		public int ArchiveGroupID { get; set; }
		[DataMember]
		public string GroupName { get; set; }

		[DataMember]
		public DateTime StartDate { get; set; }
		[DataMember]
		public DateTime EndDate { get; set; }
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public bool UseMonday { get; set; }
		[DataMember]
		public bool UseTuesday { get; set; }
		[DataMember]
		public bool UseWednesday { get; set; }
		[DataMember]
		public bool UseThursday { get; set; }
		[DataMember]
		public bool UseFriday { get; set; }
		[DataMember]
		public bool UseSaturday { get; set; }
		[DataMember]
		public bool UseSunday { get; set; }
		[DataMember]
		public bool IsMarkPublished { get; set; }

		public DOCalendarArchive() { }

		public DOCalendarArchive(DO_Calendar calendar) : base(calendar.DOF)
		{
			ID = calendar.Id;
			SchoolID = calendar.SchoolID;
			// A missing DOFID is stored as 0 rather than null.
			DOFID = calendar.DOFID ?? 0;
			ArchiveGroupID = calendar.ArchiveGroupID;

			// Zero or negative group IDs count as no group and skip both database lookups.
			if (calendar.ArchiveGroupID > 0)
			{
				using var ctx = new TDSContext(TDSContext.ConnectionType.Primary, false, true);

				var group = ctx.ArchiveGroups
					.Include(a => a.Campus)
					.Include(a => a.TermDates)
					.ThenInclude(a => a.Ranges)
					.FirstOrDefault(a => a.ID == calendar.ArchiveGroupID);

				// Without a campus and term dates holding at least one range the group's own name
				// is used instead of a term label.
				if (group.Campus != null && group.TermDates != null && group.TermDates.Ranges.Any())
				{
					// The label spans the earliest start to the latest end across all of the
					// term's ranges.
					var startDate = group.TermDates.Ranges.Select(a => a.StartDate).Min();
					var endDate = group.TermDates.Ranges.Select(a => a.EndDate).Max();

					// Ranges inside one calendar year give "Campus - TermDates.Year"; ranges
					// starting in year N and ending in N+1 give "Campus - N/N+1".
					if (startDate.Year == endDate.Year)
						GroupName = $"{group.Campus.Name} - {group.TermDates.Year}";
					else
						GroupName = $"{group.Campus.Name} - {startDate.Year}/{endDate.Year}";
				}
				else
				{
					GroupName = group.Name;
				}
				IsMarkPublished = ctx.DO_CalendarPublisheds.Any(a => a.CalendarID == calendar.Id);
			}
			else
			{
				GroupName = string.Empty;
				IsMarkPublished = false;
			}

			Name = calendar.Name;
			StartDate = calendar.StartDate;
			EndDate = calendar.EndDate;
			UseMonday = calendar.UseMonday;
			UseTuesday = calendar.UseTuesday;
			UseWednesday = calendar.UseWednesday;
			UseThursday = calendar.UseThursday;
			UseFriday = calendar.UseFriday;
			UseSaturday = calendar.UseSaturday;
			UseSunday = calendar.UseSunday;
			this.calendar = calendar;
		}
	}
}
