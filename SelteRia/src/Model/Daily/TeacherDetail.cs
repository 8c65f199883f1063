/*
 * Holds one teacher's calendar entry together with the person's contact details, filled from one
 * of five sources: the live teacher entity with an optional archived copy, a flat stored-procedure
 * row, an organiser record, an emergency-teacher entity, or an archived teacher alone. Only the
 * live-entity constructor keeps the source entity; TeacherDetailData otherwise builds a new one
 * and, on every read, copies this object's values back into it, adding number and e-mail rows
 * where they are missing. The audit properties write through to base-class backing fields and
 * track dirtiness. The UpdateDetails overloads pull changed contact and limit values back in from
 * entities and stamp the editor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary.SPModels;
using ZenvaFen;

namespace SelteRia.Model.Daily
{
    using Teacher = SelteRia.DBData.Primary.Model.Teacher;
    using EmailAddress = SelteRia.DBData.Primary.Model.EmailAddress;
	/// <summary>
	/// Under the data contract only the members marked DataMember are serialized, so the held
	/// entity, TeacherDetailData and HasData do not travel with the object.
	/// </summary>
	[DataContract]
	public class TeacherDetail : TDS_Teacher
	{
		/// <summary>
		/// The parameterless form leaves every other member at its default and teacherDetail null,
		/// so HasData is false.
		/// </summary>
		public TeacherDetail()
		{
			this.InEmergency = false;
		}

		/// <summary>
		/// Builds from the rows' navigations: the live teacher with its person, numbers, e-mail
		/// addresses and user, and the archived teacher's row when archiveDetail is given.
		/// </summary>
		public TeacherDetail(DO_TeacherDetail teacherDetail, Archive_Teacher archiveDetail)
			: this(teacherDetail, archiveDetail, teacherDetail.Teacher.Person, teacherDetail.Teacher, archiveDetail?.Teacher,
				archiveDetail?.Teacher.Person.PersonNumbers.Select(a => a.Number), archiveDetail?.Teacher.Person.PersonEmailAddresses.Select(a => a.EmailAddress),
				teacherDetail.Teacher.Person.PersonNumbers.Select(a => a.Number), teacherDetail.Teacher.Person.PersonEmailAddresses.Select(a => a.EmailAddress),
				teacherDetail.Teacher.Person.Users.Where(a => !a.RecycledOn.HasValue && !a.IsDeleted).FirstOrDefault()?.UserID)
		{
		}

		/// <summary>
		/// The live teacher's values fill the limit fields, but ProposedLoad, MaxYDLoad,
		/// ActualLoad, FinalLoad and the spare fields come from aTeacher whenever archiveDetail is
		/// given; aTeacher must then be non-null.
		/// </summary>
		public TeacherDetail(DO_TeacherDetail teacherDetail, Archive_Teacher archiveDetail, Person teaPerson, Teacher teaTeacher, Teacher aTeacher, IEnumerable<SelteRia.DBData.Primary.Model.Number> aNumbers, IEnumerable<EmailAddress> aEmails, IEnumerable<SelteRia.DBData.Primary.Model.Number> teaNumbers, IEnumerable<EmailAddress> teaEmails, int? userID)
			: base(teaPerson, teaTeacher, true)
		{
			// UserID is passed in; the chained constructor supplies the first user that is neither
			// recycled nor deleted, or null.
			this.UserID = userID;
			base.Phone = teaNumbers.Where(a => a.Type == (int)NORLAVEX_Number.NumberType.Phone).FirstOrDefault()?.PhoneNumber ?? "";
			base.Mobile = teaNumbers.Where(a => a.Type == (int)NORLAVEX_Number.NumberType.Mobile).FirstOrDefault()?.PhoneNumber ?? "";
			// Ordering by Primary puts a primary address ahead of the others; with no addresses
			// the result is the empty string.
			this.Email = teaEmails.OrderBy(a => a.Primary ? 0 : 1).FirstOrDefault()?.Address ?? "";

			this.ID = teacherDetail.Id;
			this.SchoolID = teacherDetail.SchoolID;
			this.CalendarID = teacherDetail.CalendarID;
			this.TeacherID = teacherDetail.TeacherID;
			// With no archived row the archive ID is 0, which callers can read as "no archive".
			this.ArchiveTeacherID = archiveDetail != null ? archiveDetail.ID : 0;
			this.Eligible = teaTeacher.Eligible;
			this.Priority = teaTeacher.Priority;
			this.Uncounted = teaTeacher.Uncounted;
			this.CycleLimit = teaTeacher.CycleLimit;
			this.OverallLimit = teaTeacher.OverallLimit;
			this.ProposedAllotment = teaTeacher.ProposedAllotment;
			// archiveDetail, not aTeacher, decides the source.
			this.ProposedLoad = archiveDetail != null ? aTeacher.ProposedLoad : teaTeacher.ProposedLoad;
			this.MaxYDLoad = archiveDetail != null ? aTeacher.MaxYDLoad : teaTeacher.MaxYDLoad;
			this.ActualLoad = archiveDetail != null ? aTeacher.ActualLoad : teaTeacher.ActualLoad;
			this.FinalLoad = archiveDetail != null ? aTeacher.FinalLoad : teaTeacher.FinalLoad;
			this.Order = teacherDetail.Order;
			this.InEmergency = false;
			// Archived numbers win over live ones per type; a type missing from the archive, or a
			// null aNumbers, falls through to the live list, then to "". Example: archive has only
			// a mobile, live has a phone "x", so Phone becomes "x".
			this.Phone = aNumbers?.Where(a => a.Type == (int)NORLAVEX_Number.NumberType.Phone)?.Select(a => a.PhoneNumber)?.FirstOrDefault() ?? teaNumbers?.Where(a => a.Type == (int)NORLAVEX_Number.NumberType.Phone)?.Select(a => a.PhoneNumber)?.FirstOrDefault() ?? "";
			this.Mobile = aNumbers?.Where(a => a.Type == (int)NORLAVEX_Number.NumberType.Mobile)?.Select(a => a.PhoneNumber)?.FirstOrDefault() ?? teaNumbers?.Where(a => a.Type == (int)NORLAVEX_Number.NumberType.Mobile)?.Select(a => a.PhoneNumber)?.FirstOrDefault() ?? "";
			this.OtherPhone = aNumbers?.Where(a => a.Type == (int)NORLAVEX_Number.NumberType.Other)?.Select(a => a.PhoneNumber)?.FirstOrDefault() ?? teaNumbers?.Where(a => a.Type == (int)NORLAVEX_Number.NumberType.Other)?.Select(a => a.PhoneNumber)?.FirstOrDefault() ?? "";
			// The archived teacher's first address wins, then the live teacher's first address in
			// list order, then the empty string.
			this.Email = aEmails?.Select(a => a.Address)?.FirstOrDefault() ?? teaEmails?.Select(a => a.Address)?.FirstOrDefault() ?? "";
			this.SpareField1 = archiveDetail != null ? aTeacher.SpareField1 : teaTeacher.SpareField1;
			this.SpareField2 = archiveDetail != null ? aTeacher.SpareField2 : teaTeacher.SpareField2;
			this.SpareField3 = archiveDetail != null ? aTeacher.SpareField3 : teaTeacher.SpareField3;

			// base properties
			this.CreatedOn = DateTime.SpecifyKind(teacherDetail.CreatedOn, DateTimeKind.Utc);
			this.CreatedBy = teacherDetail.CreatedBy;
			this.EditedOn = DateTime.SpecifyKind(teacherDetail.EditedOn, DateTimeKind.Utc);
			this.EditedBy = teacherDetail.EditedBy;
			this.RecycledOn = teacherDetail.RecycledOn.HasValue ? DateTime.SpecifyKind(teacherDetail.RecycledOn.Value, DateTimeKind.Utc) : null;
			this.RecycledBy = teacherDetail.RecycledBy;

			// Keeping the source entity lets TeacherDetailData update it in place, makes HasData
			// true and gives RefreshIDs an Id to read.
			this.teacherDetail = teacherDetail;
		}

		/// <summary>
		/// Builds from a flat result row with no navigation properties, so no entity is kept and
		/// TeacherDetailData would have to build one.
		/// </summary>
		public TeacherDetail(DO_GetTeacherDetailsResult doTeacherData)
			: base()
		{
			this.ID = doTeacherData.Id;
			this.SchoolID = doTeacherData.SchoolID;
			this.CalendarID = doTeacherData.CalendarID;
			this.TeacherID = doTeacherData.TeacherID;
			this.PersonID = doTeacherData.PersonID;
			// A null archive ID becomes 0.
			this.ArchiveTeacherID = doTeacherData.ArchiveId ?? 0;
			this.Title = doTeacherData.Title;
			this.FirstName = doTeacherData.FirstName;
			this.LastName = doTeacherData.LastName;
			// The row's OtherNames column feeds PreferredName.
			this.PreferredName = doTeacherData.OtherNames;
			this.MiddleName = doTeacherData.MiddleName;
			// The row's gender value goes through UtilityMethods.GenderToShort rather than being
			// copied.
			this.Gender = UtilityMethods.GenderToShort(doTeacherData.Gender);
			this.Code = doTeacherData.Code;
			this.Eligible = doTeacherData.Eligible;
			this.Priority = doTeacherData.Priority;
			this.Uncounted = doTeacherData.Uncounted;
			this.CycleLimit = doTeacherData.CycleLimit;
			this.OverallLimit = doTeacherData.OverallLimit;
			this.ProposedAllotment = doTeacherData.ProposedAllotment;
			this.ProposedLoad = doTeacherData.ProposedLoad;
			this.DaysUnavailable = doTeacherData.DaysUnavailable;
			this.PeriodsUnavailable = doTeacherData.PeriodsUnavailable;
			this.ConsecutivePeriods = doTeacherData.ConsecutivePeriods;
			this.MaxYDLoad = doTeacherData.MaxYDLoad;
			this.ActualLoad = doTeacherData.ActualLoad;
			this.FinalLoad = doTeacherData.FinalLoad;
			this.PeriodsOff = doTeacherData.PeriodsOff;
			this.Number = doTeacherData.Number;
			this.Order = doTeacherData.Order;
			// Emergency status is the only constructor input for InEmergency; a null flag counts
			// as false.
			this.InEmergency = doTeacherData.IsEmergency ?? false;
			this.Phone = doTeacherData.PhoneNumber;
			this.Mobile = doTeacherData.MobileNumber;
			this.OtherPhone = doTeacherData.OtherNumber;
			this.Email = doTeacherData.EmailAddress;
			this.SpareField1 = doTeacherData.SpareField1;
			this.SpareField2 = doTeacherData.SpareField2;
			this.SpareField3 = doTeacherData.SpareField3;

			this.CreatedOn = DateTime.SpecifyKind(doTeacherData.CreatedOn, DateTimeKind.Utc);
			this.CreatedBy = doTeacherData.CreatedBy;
			this.EditedOn = DateTime.SpecifyKind(doTeacherData.EditedOn, DateTimeKind.Utc);
			this.EditedBy = doTeacherData.EditedBy;
			this.RecycledOn = doTeacherData.RecycledOn.HasValue ? DateTime.SpecifyKind(doTeacherData.RecycledOn.Value, DateTimeKind.Utc) : null;
			this.RecycledBy = doTeacherData.RecycledBy;

			// Clearing the entity makes HasData false.
			this.teacherDetail = null;
		}

		/// <summary>
		/// Builds from an organiser record. It never has an archive row, so ArchiveTeacherID is 0.
		/// </summary>
		public TeacherDetail(OrganiserTeacher doTeacherData)
			: base()
		{
			this.ID = doTeacherData.ID;
			this.SchoolID = doTeacherData.SchoolID;
			this.CalendarID = doTeacherData.CalendarID;
			this.TeacherID = doTeacherData.TeacherID;
			this.PersonID = doTeacherData.PersonID;
			this.ArchiveTeacherID = 0;
			this.Title = doTeacherData.Title;
			this.FirstName = doTeacherData.FirstName;
			this.LastName = doTeacherData.LastName;
			this.PreferredName = doTeacherData.PreferredName;
			this.MiddleName = doTeacherData.MiddleName;
			// A missing gender becomes "N".
			this.Gender = doTeacherData.Gender ?? "N";
			this.Code = doTeacherData.Code;
			this.Eligible = doTeacherData.Eligible;
			this.Priority = doTeacherData.Priority;
			this.Uncounted = doTeacherData.Uncounted;
			this.CycleLimit = doTeacherData.CycleLimit;
			this.OverallLimit = doTeacherData.OverallLimit;
			this.ProposedAllotment = doTeacherData.ProposedAllotment;
			this.ProposedLoad = doTeacherData.ProposedLoad;
			this.DaysUnavailable = doTeacherData.DaysUnavailable;
			this.PeriodsUnavailable = doTeacherData.PeriodsUnavailable;
			this.ConsecutivePeriods = doTeacherData.ConsecutivePeriods;
			this.MaxYDLoad = doTeacherData.MaxYDLoad;
			this.ActualLoad = doTeacherData.ActualLoad;
			this.FinalLoad = doTeacherData.FinalLoad;
			this.PeriodsOff = doTeacherData.PeriodsOff;
			// Number is filled from Order here, so both properties hold the same value.
			this.Number = doTeacherData.Order;
			this.Order = doTeacherData.Order;
			this.InEmergency = false;
			this.Phone = doTeacherData.Phone;
			this.Mobile = doTeacherData.Mobile;
			this.OtherPhone = doTeacherData.OtherPhone;
			this.Email = doTeacherData.Email;
			this.SpareField1 = doTeacherData.SpareField1;
			this.SpareField2 = doTeacherData.SpareField2;
			this.SpareField3 = doTeacherData.SpareField3;

			this.CreatedOn = DateTime.SpecifyKind(doTeacherData.CreatedOn, DateTimeKind.Utc);
			this.CreatedBy = doTeacherData.CreatedBy;
			this.EditedOn = DateTime.SpecifyKind(doTeacherData.EditedOn, DateTimeKind.Utc);
			this.EditedBy = doTeacherData.EditedBy;
			this.RecycledOn = doTeacherData.RecycledOn.HasValue ? DateTime.SpecifyKind(doTeacherData.RecycledOn.Value, DateTimeKind.Utc) : null;
			this.RecycledBy = doTeacherData.RecycledBy;

			this.teacherDetail = null;
		}

		/// <summary>
		/// Builds from an emergency-teacher entity. The base receives false as its third argument
		/// where the live-entity constructor passes true. InEmergency is still set to false, and no
		/// entity is kept.
		/// </summary>
		public TeacherDetail(DO_EmergencyTeacher teacherDetail)
			: base(teacherDetail.Teacher.Person, teacherDetail.Teacher, false)
		{
			this.ID = teacherDetail.Id;
			this.SchoolID = teacherDetail.SchoolID;
			this.CalendarID = teacherDetail.CalendarID;
			this.TeacherID = teacherDetail.TeacherID;
			this.ArchiveTeacherID = 0;
			this.Eligible = teacherDetail.Teacher.Eligible;
			this.Priority = teacherDetail.Teacher.Priority;
			this.Uncounted = teacherDetail.Teacher.Uncounted;
			this.CycleLimit = teacherDetail.Teacher.CycleLimit;
			this.OverallLimit = teacherDetail.Teacher.OverallLimit;
			this.ProposedAllotment = teacherDetail.Teacher.ProposedAllotment;
			this.ProposedLoad = teacherDetail.Teacher.ProposedLoad;
			this.MaxYDLoad = teacherDetail.Teacher.MaxYDLoad;
			this.ActualLoad = teacherDetail.Teacher.ActualLoad;
			this.FinalLoad = teacherDetail.Teacher.FinalLoad;
			this.Order = teacherDetail.Order;
			this.InEmergency = false;

			if (teacherDetail.Teacher != null && teacherDetail.Teacher.Person != null)
			{
				// Each number type takes the first matching number's value or the empty string;
				// with no number links all three are empty.
				if (teacherDetail.Teacher.Person.PersonNumbers.Count > 0)
				{
					var pnm = teacherDetail.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Phone));
					Phone = pnm.Any() ? pnm.First().PhoneNumber : string.Empty;

					var pnmM = teacherDetail.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Mobile));
					Mobile = pnmM.Any() ? pnmM.First().PhoneNumber : string.Empty;

					var pnm2 = teacherDetail.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Other));
					OtherPhone = pnm2.Any() ? pnm2.First().PhoneNumber : string.Empty;
				}
				else
				{
					Phone = string.Empty;
					Mobile = string.Empty;
					OtherPhone = string.Empty;
				}

				// Only links whose own RecycledBy and whose address's RecycledBy are both null
				// count; the first such address is used, else the empty string.
				var pea = teacherDetail.Teacher.Person.PersonEmailAddresses.Where(x => x.RecycledBy == null && x.EmailAddress.RecycledBy == null);
				Email = pea.Any() ? pea.First().EmailAddress.Address : string.Empty;
			}

			this.CreatedOn = DateTime.SpecifyKind(teacherDetail.CreatedOn, DateTimeKind.Utc);
			this.CreatedBy = teacherDetail.CreatedBy;
			this.EditedOn = DateTime.SpecifyKind(teacherDetail.EditedOn, DateTimeKind.Utc);
			this.EditedBy = teacherDetail.EditedBy;
			this.RecycledOn = teacherDetail.RecycledOn.HasValue ? DateTime.SpecifyKind(teacherDetail.RecycledOn.Value, DateTimeKind.Utc) : null;
			this.RecycledBy = teacherDetail.RecycledBy;
		}

		/// <summary>
		/// Builds a detached copy of an archived teacher. ID and CalendarID are 0, and the audit
		/// stamps are now and user 0.
		/// </summary>
		public TeacherDetail(Archive_Teacher teacherDetail)
			: base(teacherDetail.Teacher.Person, teacherDetail.Teacher, false)
		{
			this.ID = 0;
			// First throws when the person has no school link.
			this.SchoolID = teacherDetail.Teacher.Person.SchoolPeople.First().SchoolID;
			this.CalendarID = 0;
			this.Eligible = teacherDetail.Teacher.Eligible;
			this.Priority = teacherDetail.Teacher.Priority;
			this.Uncounted = teacherDetail.Teacher.Uncounted;
			this.CycleLimit = teacherDetail.Teacher.CycleLimit;
			this.OverallLimit = teacherDetail.Teacher.OverallLimit;
			this.ProposedAllotment = teacherDetail.Teacher.ProposedAllotment;
			this.ProposedLoad = teacherDetail.Teacher.ProposedLoad;
			this.MaxYDLoad = teacherDetail.Teacher.MaxYDLoad;
			this.ActualLoad = teacherDetail.Teacher.ActualLoad;
			this.FinalLoad = teacherDetail.Teacher.FinalLoad;
			this.InEmergency = false;

			if (teacherDetail.Teacher != null && teacherDetail.Teacher.Person != null)
			{
				if (teacherDetail.Teacher.Person.PersonNumbers.Count > 0)
				{
					var pnm = teacherDetail.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Phone));
					Phone = pnm.Any() ? pnm.First().PhoneNumber : string.Empty;

					var pnmM = teacherDetail.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Mobile));
					Mobile = pnmM.Any() ? pnmM.First().PhoneNumber : string.Empty;

					var pnm2 = teacherDetail.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Other));
					OtherPhone = pnm2.Any() ? pnm2.First().PhoneNumber : string.Empty;
				}
				else
				{
					Phone = string.Empty;
					Mobile = string.Empty;
					OtherPhone = string.Empty;
				}
				// Unlike the emergency constructor, the first e-mail link is taken without
				// checking whether it is recycled.
				Email = teacherDetail.Teacher.Person.PersonEmailAddresses.Count > 0 ? teacherDetail.Teacher.Person.PersonEmailAddresses.First().EmailAddress.Address : string.Empty;
			}

			this.CreatedOn = DatesAndTimes.Now;
			this.CreatedBy = 0;
			this.EditedOn = DatesAndTimes.Now;
			this.EditedBy = 0;
			this.RecycledOn = null;
			this.RecycledBy = 0;

			// The entity references and the teacher and person IDs are cleared last, after the
			// base constructor has used them. HasData is false, and TeacherDetailData builds fresh
			// rows rather than touching the archived ones.
			this.person = null;
			this._Teacher = null;
			this.TeacherID = 0;
			this.PersonID = 0;
			this.teacherDetail = null;
		}

		#region modelBits
		// private props
		private DO_TeacherDetail teacherDetail;
		/// <summary>
		/// Backing fields for the overridden audit properties. Their setters also copy each value
		/// to the matching _T and plain-underscore fields.
		/// </summary>
		private DateTime _DCreatedOn;
		private int _DCreatedBy;
		private DateTime _DEditedOn;
		private int _DEditedBy;
		private int? _DRecycledBy;
		private DateTime? _DRecycledOn;

		/// <summary>
		/// Returns the held entity, creating one on first use, after copying this object's current
		/// values into it, so each read reflects later property changes.
		/// </summary>
		internal DO_TeacherDetail TeacherDetailData
		{
			get
			{
				// With no held entity, the base teacher and person data are linked and wrapped in
				// a new entity. That entity is then kept, so HasData turns true.
				if (teacherDetail == null)
				{
					TeacherData.Person = PersonData;
					teacherDetail = new DO_TeacherDetail();

					teacherDetail.Teacher = TeacherData;
				}

				teacherDetail.Id = this.ID;
				teacherDetail.SchoolID = this.SchoolID;
				teacherDetail.CalendarID = this.CalendarID;
				teacherDetail.TeacherID = this.TeacherID;

				teacherDetail.Order = this.Order;

				teacherDetail.CreatedOn = CreatedOn;
				teacherDetail.CreatedBy = CreatedBy;
				teacherDetail.EditedOn = EditedOn;
				teacherDetail.EditedBy = EditedBy;
				teacherDetail.RecycledOn = RecycledOn;
				teacherDetail.RecycledBy = RecycledBy;

				teacherDetail.Teacher.Eligible = this.Eligible;
				teacherDetail.Teacher.Priority = this.Priority;
				teacherDetail.Teacher.Uncounted = this.Uncounted;
				teacherDetail.Teacher.CycleLimit = this.CycleLimit;
				teacherDetail.Teacher.OverallLimit = this.OverallLimit;
				teacherDetail.Teacher.ProposedAllotment = this.ProposedAllotment;
				teacherDetail.Teacher.ProposedLoad = this.ProposedLoad;
				teacherDetail.Teacher.MaxYDLoad = this.MaxYDLoad;
				teacherDetail.Teacher.ActualLoad = this.ActualLoad;
				teacherDetail.Teacher.FinalLoad = this.FinalLoad;
				// Every read gives the teacher a new Guid key, so two reads never leave the same
				// key behind.
				teacherDetail.Teacher.Key = Guid.NewGuid();

				// Empty contact values are skipped, so a cleared phone leaves any existing number
				// unchanged rather than removing it.
				if (!string.IsNullOrEmpty(Phone))
				{
					var pnLandLine = teacherDetail.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Phone));

					// When no number of this type exists, a new number row is linked. It is
					// stamped with this object's audit values and has no digits until the next
					// step fills them.
					if (pnLandLine.Count() == 0)
						teacherDetail.Teacher.Person.PersonNumbers.Add(new PersonNumber()
						{
							Number = new SelteRia.DBData.Primary.Model.Number()
							{
								Type = (int)NORLAVEX_Number.NumberType.Phone,
								CreatedBy = CreatedBy,
								CreatedOn = CreatedOn,
								EditedBy = EditedBy,
								EditedOn = EditedOn
							}
						});

					// The number list is queried again so that First finds the row added above.
					pnLandLine = teacherDetail.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Phone));

					pnLandLine.First().PhoneNumber = Phone;
				}

				if (!string.IsNullOrEmpty(Mobile))
				{
					var pnMobile = teacherDetail.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Mobile));

					if (pnMobile.Count() == 0)
						teacherDetail.Teacher.Person.PersonNumbers.Add(new PersonNumber()
						{
							Number = new SelteRia.DBData.Primary.Model.Number()
							{
								Type = (int)NORLAVEX_Number.NumberType.Mobile,
								CreatedBy = CreatedBy,
								CreatedOn = CreatedOn,
								EditedBy = EditedBy,
								EditedOn = EditedOn
							}
						});

					// pnMobile is a deferred query, so First re-runs it and also sees a row just
					// added.
					pnMobile.First().PhoneNumber = Mobile;
				}

				if (!string.IsNullOrEmpty(OtherPhone))
				{
					var pnOther = teacherDetail.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Other));

					if (pnOther.Count() == 0)
						teacherDetail.Teacher.Person.PersonNumbers.Add(new PersonNumber()
						{
							Number = new SelteRia.DBData.Primary.Model.Number()
							{
								Type = (int)NORLAVEX_Number.NumberType.Other,
								CreatedBy = CreatedBy,
								CreatedOn = CreatedOn,
								EditedBy = EditedBy,
								EditedOn = EditedOn
							}
						});

					// The Other type follows the same add-then-fill pattern as Phone and Mobile.
					pnOther.First().PhoneNumber = OtherPhone;
				}

				if (!string.IsNullOrEmpty(Email))
				{
					// A new address row is added only when the person has no e-mail links at all;
					// otherwise the first existing link's address is overwritten.
					if (teacherDetail.Teacher.Person.PersonEmailAddresses.Count == 0)
						teacherDetail.Teacher.Person.PersonEmailAddresses.Add(new PersonEmailAddress()
						{
							EmailAddress = new EmailAddress()
							{
								CreatedBy = CreatedBy,
								CreatedOn = CreatedOn,
								EditedBy = EditedBy,
								EditedOn = EditedOn
							}
						});

					teacherDetail.Teacher.Person.PersonEmailAddresses.First().EmailAddress.Address = Email;
				}

				return teacherDetail;
			}
		}

		/// <summary>
		/// True only while an entity is held, either from the live-entity constructor or after
		/// TeacherDetailData has been read.
		/// </summary>
		public bool HasData
		{
			get
			{
				return teacherDetail != null;
			}
		}

		[DataMember]
		public override int ID { get; set; }

		[DataMember]
		public int SchoolID { get; set; }

		[DataMember]
		public int CalendarID { get; set; }

		[DataMember]
		public override int TeacherID { get; set; }

		[DataMember]
		public int ArchiveTeacherID { get; set; }

		/// <summary>
		/// Declared with new, so code typed as TDS_Teacher reads the base class's Phone, not this
		/// one.
		/// </summary>
		[DataMember]
		public new string Phone { get; set; }

		[DataMember]
		public new string Mobile { get; set; }

		[DataMember]
		public string OtherPhone { get; set; }

		[DataMember]
		public bool InEmergency { get; set; }

		[DataMember]
		public override int Order { get; set; }

		[DataMember]
		public override DateTime CreatedOn
		{
			get
			{
				return _DCreatedOn;
			}
			set
			{
				// The dirty flag only ever turns on: setting an equal value leaves it as it was,
				// and a different value sets it until something else clears it. Example: CreatedOn
				// is t and is set to t again, so the flag is unchanged.
				_IsDirty = _IsDirty || value != _DCreatedOn;
				_DCreatedOn = value;
				_TCreatedOn = value;
				_CreatedOn = value;
			}
		}

		[DataMember]
		public override int CreatedBy
		{
			get
			{
				return _DCreatedBy;
			}
			set
			{
				// Example: CreatedBy is 5. Setting 5 leaves the flag alone; setting 6 makes it
				// true.
				_IsDirty = _IsDirty || value != _DCreatedBy;
				_DCreatedBy = value;
				_TCreatedBy = value;
				_CreatedBy = value;
			}
		}

		[DataMember]
		public override DateTime EditedOn
		{
			get
			{
				return _DEditedOn;
			}
			set
			{
				_IsDirty = _IsDirty || value != _DEditedOn;
				_DEditedOn = value;
				_TEditedOn = value;
				_EditedOn = value;
			}
		}

		[DataMember]
		public override int EditedBy
		{
			get
			{
				return _DEditedBy;
			}
			set
			{
				_IsDirty = _IsDirty || value != _DEditedBy;
				_DEditedBy = value;
				_TEditedBy = value;
				_EditedBy = value;
			}
		}

		[DataMember]
		public override int? RecycledBy
		{
			get
			{
				return _DRecycledBy;
			}
			set
			{
				// Unlike the created and edited setters, the recycled setters never mark the
				// object dirty.
				_DRecycledBy = value;
				_TRecycledBy = value;
				_RecycledBy = value;
			}
		}

		[DataMember]
		public override DateTime? RecycledOn
		{
			get
			{
				return _DRecycledOn;
			}
			set
			{
				_DRecycledOn = value;
				_TRecycledOn = value;
				_RecycledOn = value;
			}
		}

		/// <summary>
		/// Returns whether anything changed, starting from the base UpdateDetails result for the
		/// person. It then overwrites phone, mobile and other only for types the archived person
		/// actually has; e-mail is not touched. With no teacher it returns false and nothing is
		/// stamped.
		/// </summary>
		public bool UpdateDetails(Archive_Teacher teacherDetail, int requestorId)
		{
			bool hasChanged = false;

			if (teacherDetail.Teacher != null)
			{
				hasChanged = UpdateDetails(teacherDetail.Teacher.Person, requestorId);

				if (teacherDetail.Teacher != null && teacherDetail.Teacher.Person != null)
				{
					if (teacherDetail.Teacher.Person.PersonNumbers.Count > 0)
					{
						var pnm = teacherDetail.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Phone));

						if (pnm.Any())
						{
							// Once hasChanged is true the comparison is skipped, but the value is
							// still copied. Example: Phone "1" against archived "2" gives true.
							hasChanged = hasChanged || this.Phone != pnm.First().PhoneNumber;
							this.Phone = pnm.First().PhoneNumber;
						}

						var pnmM = teacherDetail.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Mobile));

						if (pnmM.Any())
						{
							hasChanged = hasChanged || this.Mobile != pnmM.First().PhoneNumber;
							this.Mobile = pnmM.First().PhoneNumber;
						}

						var pnm2 = teacherDetail.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Other));

						if (pnm2.Any())
						{
							hasChanged = hasChanged || this.OtherPhone != pnm2.First().PhoneNumber;
							this.OtherPhone = pnm2.First().PhoneNumber;
						}
					}
				}

				// The edit stamp is applied whenever a teacher exists, even if nothing differed,
				// and the setters may set the dirty flag.
				this.EditedOn = DatesAndTimes.Now;
				this.EditedBy = requestorId;
			}

			return hasChanged;
		}

		/// <summary>
		/// Like the archive overload, but it also copies the eligibility, priority, uncounted and
		/// limit fields, does not copy the loads, and reports no change flag.
		/// </summary>
		public void UpdateDetails(DO_TeacherDetail teacherDetail, int requestorId)
		{
			if (teacherDetail.Teacher != null)
			{
				UpdateDetails(teacherDetail.Teacher.Person, requestorId);

				this.Eligible = teacherDetail.Teacher.Eligible;
				this.Priority = teacherDetail.Teacher.Priority;
				this.Uncounted = teacherDetail.Teacher.Uncounted;
				this.CycleLimit = teacherDetail.Teacher.CycleLimit;
				this.OverallLimit = teacherDetail.Teacher.OverallLimit;

				if (teacherDetail.Teacher != null && teacherDetail.Teacher.Person != null)
				{
					if (teacherDetail.Teacher.Person.PersonNumbers.Count > 0)
					{
						var pnm = teacherDetail.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Phone));

						if (pnm.Any())
						{
							this.Phone = pnm.First().PhoneNumber;
						}

						var pnmM = teacherDetail.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Mobile));

						if (pnmM.Any())
						{
							this.Mobile = pnmM.First().PhoneNumber;
						}

						var pnm2 = teacherDetail.Teacher.Person.PersonNumbers.Select(q => q.Number).Where(p => p.Type.Equals((int)NORLAVEX_Number.NumberType.Other));

						if (pnm2.Any())
						{
							this.OtherPhone = pnm2.First().PhoneNumber;
						}
					}
				}

				this.EditedOn = DatesAndTimes.Now;
				this.EditedBy = requestorId;
			}
		}

		/// <summary>
		/// Reads Id from the held entity, so it throws NullReferenceException when none is held, as
		/// after the flat, organiser, emergency or archive constructors before TeacherDetailData
		/// has been read.
		/// </summary>
		internal void RefreshIDs()
		{
			this.ID = teacherDetail.Id;
		}
		#endregion
	}
}
