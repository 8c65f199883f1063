/*
 * Finds, creates and updates a preferences file's student entries. The two Ids methods build the
 * same join of school students, non-applicant persons, file entries and their receipts. They group
 * it per entry and apply eight filters in memory; IdsBySearch returns student ids while IdsByGroup
 * returns entry ids. InsertWP_Students adds entries for students not yet in the file.
 * UpdateWP_Students writes an edited model back onto the student, notification email, receipts and
 * preferences, collecting change sets that are logged before the single save. Both write methods
 * return models reloaded through WebPreferenceData.GetWP_Students.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using BCrypt.Net;
using EFCore.BulkExtensions;
using ImportExport;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System.Configuration;
using SelteRia.DBData.Primary;
using static ZenvaFen.DatesAndTimes;

namespace SelteRia.Business.WebPreferences
{
    public partial class StudentData
    {
		public static async Task<IEnumerable<long>> IdsBySearch(int schoolId, int wpFileId, ZenvaFen.Filters.Filters filters, int requestorId)
		{
			await DataAccessSecurity.CheckWPStudentAccess(schoolId, wpFileId, requestorId);

			// Each of the eight filters must be present by PropertyName, or First throws
			// InvalidOperationException before any query runs.
			var homeGroupF = filters.AvailableFilters.First(f => f.PropertyName == "HomeGroup");
			var houseF = filters.AvailableFilters.First(f => f.PropertyName == "House");
			var rollClassF = filters.AvailableFilters.First(f => f.PropertyName == "RollClass");
			var yearLevelF = filters.AvailableFilters.First(f => f.PropertyName == "YearLevel");
			var firstNameF = filters.AvailableFilters.First(f => f.PropertyName == "FirstName");
			var middleNameF = filters.AvailableFilters.First(f => f.PropertyName == "MiddleName");
			var lastNameF = filters.AvailableFilters.First(f => f.PropertyName == "LastName");
			var submissionF = filters.AvailableFilters.First(f => f.PropertyName == "Submissions");

			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				// Two inner joins keep only the school's students whose person is not an applicant
				// and who have an entry in this file. SelectMany with DefaultIfEmpty keeps an
				// entry with no receipt as a single row with a null receipt. After grouping per
				// entry, Submission is SUBMIT when any receipt has a positive ID. The filters run
				// in memory after AsEnumerable, and each reads as (field == Value) == Like. With
				// Like true and Value 7A only home group 7A passes; with Like false everything
				// except 7A passes.
				return db.Students.Where(s => s.SchoolID == schoolId)
					.Join(
						   db.Persons.Where(p => p.IsApplicant == false),
						   s => s.StudentID,
						   p => p.PersonID,
						   (s, p) => new { s, p })
					.Join(
						   db.WP_Students.Where(wps => wps.WP_FileID == wpFileId),
						   a => (int)a.s.StudentID,
						   wps => (int)wps.StudentID,
						   (a, wps) => new { a.s, a.p, wps })
					.SelectMany(
						   x => db.WP_Receipts.Where(a => a.WP_StudentID == x.wps.ID).DefaultIfEmpty(),
						   (a, r) => new { a.s, a.p, a.wps, r })
					.GroupBy(x => new { x.s, x.p, x.wps })
					.Select(q => new
					{
						StudentID = (int)q.Key.s.StudentID,
						HomeGroup = q.Key.s.HomeGroup,
						House = q.Key.s.House,
						RollClass = q.Key.s.RollClass,
						YearLevel = q.Key.s.YearLevel,
						FirstName = q.Key.p.FirstName,
						MiddleName = q.Key.p.MiddleName,
						LastName = q.Key.p.LastName,
						Submission = q.Any(a => a.r.ID > 0) ? "SUBMIT" : "YETSUBMIT"
					})
					.AsEnumerable()
					.Where(x =>
							(x.HomeGroup == homeGroupF.Value == homeGroupF.Like)
							&& (x.House == houseF.Value == houseF.Like)
							&& (x.RollClass == rollClassF.Value == rollClassF.Like)
							&& (x.YearLevel == yearLevelF.Value == yearLevelF.Like)
							&& (x.FirstName == firstNameF.Value == firstNameF.Like)
							&& (x.MiddleName == middleNameF.Value == middleNameF.Like)
							&& (x.LastName == lastNameF.Value == lastNameF.Like)
							&& (x.Submission == submissionF.Value == submissionF.Like))
					.Select(x => (long)x.StudentID)
					.ToArray();
			}
		}

		/// <summary>
		/// Entries copy AllowPrerequisiteBreaches and UnitCutoff from the student on top of the
		/// fields BatchAddStudents copies, but ConfirmationRequired is not set here.
		/// </summary>
		public static async Task<IEnumerable<Model.WebPreferences.WP_Student>> InsertWP_Students(IEnumerable<int> studentIds, int fileId, int requestorId)
		{
			Model.WebPreferences.WP_Student[] defaults = (await WebPreferenceData.GetWP_Students(fileId, requestorId)).ToArray();
			int[] ids = studentIds.ToArray();
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				// Students already in the file are dropped, so repeating a call with the same ids
				// adds nothing.
				var existingIDs = await db.WP_Students.Where(a => a.WP_FileID == fileId && ids.Contains((int)a.StudentID)).Select(a => (int)a.StudentID).ToArrayAsync();
				ids = ids.Where(a => !existingIDs.Contains(a)).ToArray();
				// Ids with no matching student row produce no entry and raise no error.
				DBData.Primary.Model.Student[] students = await db.Students.Where(a => ids.Contains((int)a.StudentID)).ToArrayAsync();
				DBData.Primary.Model.WP_Student[] newItems = students.Select(a => new DBData.Primary.Model.WP_Student()
				{
					WP_FileID = fileId,
					StudentID = a.StudentID,
					AllowPrerequisiteBreaches = a.AllowPrerequisiteBreaches,
					HomeGroup = a.HomeGroup,
					House = a.House,
					RollClass = a.RollClass,
					UnitCutoff = a.UnitCutoff,
					YearLevel = a.YearLevel,
					CreatedBy = requestorId,
					EditedBy = requestorId,
					CreatedOn = Now,
					EditedOn = Now
				}).ToArray();
				await db.WP_Students.AddRangeAsync(newItems);
				await db.SaveChangesAsync();
				// The new ids are read after SaveChangesAsync has filled the keys of the added
				// entities, so the reload selects exactly the entries created here.
				return await WebPreferenceData.GetWP_Students(newItems.Select(a => a.ID), requestorId);
			}
		}

		/// <summary>
		/// Uses the same join and filters as IdsBySearch, with three differences. The grouping and
		/// Submission test run in memory, a receipt counts when it is not null, and the result is
		/// the file entry ID rather than the student ID.
		/// </summary>
		public static async Task<IEnumerable<long>> IdsByGroup(int schoolId, int wpFileId, ZenvaFen.Filters.Filters filters, int requestorId)
		{
			await DataAccessSecurity.CheckWPStudentAccess(schoolId, wpFileId, requestorId);

			// The same eight filters are required, and a missing one throws before the query runs.
			var homeGroupF = filters.AvailableFilters.First(f => f.PropertyName == "HomeGroup");
			var houseF = filters.AvailableFilters.First(f => f.PropertyName == "House");
			var rollClassF = filters.AvailableFilters.First(f => f.PropertyName == "RollClass");
			var yearLevelF = filters.AvailableFilters.First(f => f.PropertyName == "YearLevel");
			var firstNameF = filters.AvailableFilters.First(f => f.PropertyName == "FirstName");
			var middleNameF = filters.AvailableFilters.First(f => f.PropertyName == "MiddleName");
			var lastNameF = filters.AvailableFilters.First(f => f.PropertyName == "LastName");
			var submissionF = filters.AvailableFilters.First(f => f.PropertyName == "Submissions");

			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				// All joined rows are loaded before grouping. An entry with no receipt still
				// appears once, as a group holding a single null receipt, and so counts as
				// YETSUBMIT.
				return db.Students.Where(s => s.SchoolID == schoolId)
					.Join(
						   db.Persons.Where(p => p.IsApplicant == false),
						   s => s.StudentID,
						   p => p.PersonID,
						   (s, p) => new { s, p })
					.Join(
						   db.WP_Students.Where(wps => wps.WP_FileID == wpFileId),
						   a => (int)a.s.StudentID,
						   wps => (int)wps.StudentID,
						   (a, wps) => new { a.s, a.p, wps })
					.SelectMany(
						   x => db.WP_Receipts.Where(a => a.WP_StudentID == x.wps.ID).DefaultIfEmpty(),
						   (a, r) => new { a.s, a.p, a.wps, r })
					.AsEnumerable()
					.GroupBy(x => new { x.s, x.p, x.wps }, x => x.r)
					.Select(q => new
					{
						ID = q.Key.wps.ID,
						HomeGroup = q.Key.s.HomeGroup,
						House = q.Key.s.House,
						RollClass = q.Key.s.RollClass,
						YearLevel = q.Key.s.YearLevel,
						FirstName = q.Key.p.FirstName,
						MiddleName = q.Key.p.MiddleName,
						LastName = q.Key.p.LastName,
						Submission = q.Any(r => r != null) ? "SUBMIT" : "YETSUBMIT"
					}).Where(x =>
							(x.HomeGroup == homeGroupF.Value == homeGroupF.Like)
							&& (x.House == houseF.Value == houseF.Like)
							&& (x.RollClass == rollClassF.Value == rollClassF.Like)
							&& (x.YearLevel == yearLevelF.Value == yearLevelF.Like)
							&& (x.FirstName == firstNameF.Value == firstNameF.Like)
							&& (x.MiddleName == middleNameF.Value == middleNameF.Like)
							&& (x.LastName == lastNameF.Value == lastNameF.Like)
							&& (x.Submission == submissionF.Value == submissionF.Like))
					.Select(x => x.ID)
					.ToArray();
			}
		}

		/// <summary>
		/// Only the first change set recorded in a call receives the caller's newChangeBatch value;
		/// every later change set gets false.
		/// </summary>
		public static async Task<IEnumerable<Model.WebPreferences.WP_Student>> UpdateWP_Students(IEnumerable<Model.WebPreferences.WP_Student> students, int schoolId, int requestorId, bool newChangeBatch = false)
		{
			using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
			{
				// Change sets accumulate across all students and are logged once, just before the
				// save.
				Logging.TypedLogChangeSetCollection<Model.WebPreferences.WP_Student> changes = new Logging.TypedLogChangeSetCollection<Model.WebPreferences.WP_Student>();
				var fileMode = (Model.WebPreferences.WP_File.FileMode)Enum.Parse(typeof(Model.WebPreferences.WP_File.FileMode), ConfigurationManager.AppSettings["WP_File.FileMode"]);
				// Receipts that had preferences removed are collected here and excluded from the
				// receipt deletion after the loop.
				List<DBData.Primary.Model.WP_Receipt> rcptsToRemove = new List<DBData.Primary.Model.WP_Receipt>();
				foreach (Model.WebPreferences.WP_Student student in students)
				{
					// FirstAsync throws when no entry has the model's ID, so every incoming
					// student must already exist.
					DBData.Primary.Model.WP_Student dbData = await db.WP_Students.Where(a => a.ID == student.ID)
						.Include("Student.Person")
						.Include("Student.StudentTestingProfile.StudentTestingPoolMemberships.TestPool.Test")
						.Include("Student.StudentTestingProfile.SubjectExclusionReasons")
						.Include("Student.StudentTestingProfile.StudentExcludedFootprints")
						.FirstAsync();
					DBData.Primary.Model.Person person = dbData.Student.Person;
					// The model's values overwrite these student columns unconditionally, null or
					// not. Only the notification email, preference and receipt changes are
					// recorded as change sets.
					dbData.Student.LocalGivenName = student.LocalGivenName;
					dbData.Student.LocalMiddleName = student.LocalMiddleName;
					dbData.Student.LocalFamilyName = student.LocalFamilyName;
					dbData.Student.Hearing = student.Hearing;
					dbData.Student.Vision = student.Vision;
					dbData.Student.EducationalAccommodations = student.EducationalAccommodations;
					dbData.Student.MedicalAccommodations = student.MedicalAccommodations;
					dbData.Student.PersonalNeedsProfile = student.PersonalNeedsProfile;
					dbData.Student.MinimumCoreSubjects = student.MinimumCoreSubjects;
					dbData.Student.MinimumEnrichmentSubjects = student.MinimumEnrichmentSubjects;
					dbData.Student.MaximumParticipatingPools = student.MaximumParticipatingPools;
					dbData.Student.EligibilityIgnored = student.EligibilityIgnored;
					dbData.Student.AllowPrerequisiteBreaches = student.AllowPrerequisiteBreaches;
					dbData.Student.UnitCutoff = student.UnitCutoff;
					dbData.Student.HomeGroup = student.HomeGroup;
					dbData.Student.House = student.House;
					dbData.Student.RollClass = student.RollClass;
					dbData.Student.YearLevel = student.YearLevel;
					// Only the first email row with Notification type and WebPreferences category
					// is treated as the person's notification address.
					DBData.Primary.Model.PersonEmailAddress? note = person.PersonEmailAddresses.FirstOrDefault(a => a.Type == (int)MessageTemplateHeaderAddressType.Notification && a.Category == (int)MessageTemplateType.WebPreferences);
					// An empty or null email removes the row, a new email adds one, and a
					// different email updates it. Only the update case records a change set.
					if (string.IsNullOrEmpty(student.NotificationEmail))
					{
						if (note != null) db.PersonEmailAddresses.Remove(note);
					}
					else
					{
						if (note == null)
						{
							note = new DBData.Primary.Model.PersonEmailAddress()
							{
								PersonID = dbData.Student.StudentID,
								EmailAddress = student.NotificationEmail,
								Type = (int)MessageTemplateHeaderAddressType.Notification,
								Category = (int)MessageTemplateType.WebPreferences,
								CreatedBy = requestorId,
								EditedBy = requestorId,
								CreatedOn = Now,
								EditedOn = Now
							};
							db.PersonEmailAddresses.Add(note);
						}
						else if (note.EmailAddress != student.NotificationEmail)
						{
							string original = note.EmailAddress;
							note.EmailAddress = student.NotificationEmail;
							note.Update(requestorId);
							changes.AddRange(new List<Logging.TypedLogChangeSet<Model.WebPreferences.WP_Student>> { new Logging.TypedLogChangeSet<Model.WebPreferences.WP_Student>(student, new
							{
								NotificationEmail = original
							}, new
							{
								NotificationEmail = student.NotificationEmail
							}, Logging.Log.Operation.Update, newChangeBatch) });
							newChangeBatch = false;
						}
					}

					// receiptIds starts with every stored receipt and loses each one the model
					// still sends. Whatever remains is deleted after the loop.
					int[] receiptIds = dbData.WP_Receipts.Select(a => (int)a.ID).ToArray();
					// Only incoming receipts with a positive ID are matched to stored ones; ID 0
					// marks a new receipt, which is inserted further down.
					foreach (KeyValuePair<DBData.Primary.Model.WP_Receipt, Model.WebPreferences.WP_Receipt> existingReceipt in dbData.WP_Receipts.Join(student.Receipts.Where(a => a.ID > 0), a => a.ID, b => b.ID, (a, b) => new KeyValuePair<DBData.Primary.Model.WP_Receipt, Model.WebPreferences.WP_Receipt>(a, b)))
					{
						receiptIds = receiptIds.Where(a => a != existingReceipt.Key.ID).ToArray();
						// preferenceIds works the same way for this receipt's preferences: matched
						// ones are taken out, and the leftovers are deleted.
						int[] preferenceIds = existingReceipt.Key.WP_Preferences.Select(a => (int)a.ID).ToArray();
						foreach (KeyValuePair<DBData.Primary.Model.WP_Preference, Model.WebPreferences.WP_Preference> existingPref in existingReceipt.Key.WP_Preferences.Join(existingReceipt.Value.Preferences.Where(a => a.ID > 0), a => a.ID, b => b.ID, (a, b) => new KeyValuePair<DBData.Primary.Model.WP_Preference, Model.WebPreferences.WP_Preference>(a, b)))
						{
							preferenceIds = preferenceIds.Where(a => a != existingPref.Key.ID).ToArray();
							Model.WebPreferences.WP_Preference existingRcpt = existingReceipt.Value.Preferences.First(p => p.ID == existingPref.Key.ID);
							// The stored preference is compared with the incoming one through the
							// model's inequality. When they differ, the change is logged and Rank
							// is copied; the other fields are copied in the loop over kept
							// preferences below.
							if (new Model.WebPreferences.WP_Preference(existingPref.Key) != existingRcpt)
							{
								changes.AddRange(new List<Logging.TypedLogChangeSet<Model.WebPreferences.WP_Student>> { new Logging.TypedLogChangeSet<Model.WebPreferences.WP_Student>(student, new Model.WebPreferences.WP_Preference(existingPref.Key), existingRcpt, Logging.Log.Operation.Update, newChangeBatch) });
								newChangeBatch = false;
								existingPref.Key.Rank = (int)existingRcpt.Rank;
							}
						}
						// Leftover preferences are logged as deletes against an empty preference,
						// and their receipt is kept off the receipt deletion list.
						var chosen = existingReceipt.Key.WP_Preferences.Where(a => preferenceIds.Contains((int)a.ID));
						foreach (DBData.Primary.Model.WP_Preference removal in chosen)
						{
							rcptsToRemove.Add(removal.WP_Receipt);
							changes.AddRange(new List<Logging.TypedLogChangeSet<Model.WebPreferences.WP_Student>> { new Logging.TypedLogChangeSet<Model.WebPreferences.WP_Student>(student, new Model.WebPreferences.WP_Preference(removal), new Model.WebPreferences.WP_Preference(), Logging.Log.Operation.Delete, newChangeBatch) });
							newChangeBatch = false;
						}
						Model.WebPreferences.WP_Receipt receipt = existingReceipt.Value;
						// Receipt header fields are copied only when the model reports a
						// difference, and that difference is logged first.
						if (new Model.WebPreferences.WP_Receipt(existingReceipt.Key) != receipt)
						{
							changes.AddRange(new List<Logging.TypedLogChangeSet<Model.WebPreferences.WP_Student>> { new Logging.TypedLogChangeSet<Model.WebPreferences.WP_Student>(student, new Model.WebPreferences.WP_Receipt(existingReceipt.Key), receipt, Logging.Log.Operation.Update, newChangeBatch) });
							newChangeBatch = false;
							existingReceipt.Key.MaximumSubjects = receipt.MaximumSubjects;
							existingReceipt.Key.MinimumCore = receipt.MinimumCore;
							existingReceipt.Key.MinimumEnrichment = receipt.MinimumEnrichment;
							existingReceipt.Key.NAME = receipt.NAME;
							existingReceipt.Key.UnitCutoff = receipt.UnitCutoff;
							existingReceipt.Key.Verified = receipt.Verified;
						}
						// Every kept preference gets its Preference_ID, CourseOfferingID and Rank
						// from the model plus an edit stamp, whether it changed or not.
						var considered = existingReceipt.Key.WP_Preferences.Where(a => !preferenceIds.Contains((int)a.ID));
						foreach (DBData.Primary.Model.WP_Preference preference in considered)
						{
							Model.WebPreferences.WP_Preference existingPref = existingReceipt.Value.Preferences.First(p => p.ID == preference.ID);
							preference.Preference_ID = (int)existingPref.Preference_ID;
							preference.CourseOfferingID = (int)existingPref.CourseOfferingID;
							preference.Rank = (int)existingPref.Rank;
							preference.Update(requestorId);
						}
						// Incoming preferences with ID 0 become new rows attached to the stored
						// receipt through the navigation, so their receipt key is set on save.
						db.WP_Preferences.AddRange(existingReceipt.Value.Preferences.Where(a => a.ID == 0).Select(a => new DBData.Primary.Model.WP_Preference()
						{
							Rank = (int)a.Rank,
							Preference_ID = (int)a.Preference_ID,
							WP_Receipt = existingReceipt.Key,
							CreatedBy = requestorId,
							EditedBy = requestorId,
							CreatedOn = Now,
							EditedOn = Now
						}));
						// The leftover preferences are removed through a query on their IDs rather
						// than from the loaded collection.
						db.WP_Preferences.RemoveRange(db.WP_Preferences.Where(p => preferenceIds.Contains((int)p.ID)));
					}
					// Stored receipts the model no longer sends are deleted, except any that owned
					// a removed preference. For example, with receipts 4 and 5 stored and the
					// model sending only 4, receiptIds is left as {5} and receipt 5 is removed.
					db.WP_Receipts.RemoveRange(db.WP_Receipts.Where(a => receiptIds.Contains((int)a.ID) && !rcptsToRemove.Select(b => (int)b.ID).Contains((int)a.ID)));

					// Each receipt with ID 0 is inserted for this entry, with its preferences
					// linked through the new entity so their keys resolve at save. One insert
					// change set is logged per receipt.
					foreach (Model.WebPreferences.WP_Receipt existingRcpt in student.Receipts.Where(a => a.ID == 0))
					{
						var newbie = db.WP_Receipts.Add(new DBData.Primary.Model.WP_Receipt()
						{
							WP_StudentID = dbData.ID,
							MaximumSubjects = existingRcpt.MaximumSubjects,
							MinimumCore = existingRcpt.MinimumCore,
							MinimumEnrichment = (int)existingRcpt.MinimumEnrichment,
							NAME = existingRcpt.NAME,
							UnitCutoff = (int)existingRcpt.UnitCutoff,
							Verified = existingRcpt.Verified,
							CreatedBy = requestorId,
							EditedBy = requestorId,
							CreatedOn = Now,
							EditedOn = Now
						});
						db.WP_Preferences.AddRange(existingRcpt.Preferences.Select( a => new DBData.Primary.Model.WP_Preference()
						{
							Rank = (int)a.Rank,
							Preference_ID = (int)a.Preference_ID,
							WP_Receipt = newbie.Entity,
							CreatedBy = requestorId,
							EditedBy = requestorId,
							CreatedOn = Now,
							EditedOn = Now
						}));
						changes.AddRange(new List<Logging.TypedLogChangeSet<Model.WebPreferences.WP_Student>> { new Logging.TypedLogChangeSet<Model.WebPreferences.WP_Student>(student, new { }, existingRcpt, Logging.Log.Operation.Insert, newChangeBatch) });
						newChangeBatch = false;
					}
				}
				// Logging runs before the save and uses the same context as the edits.
				await changes.LogChangeSets(db, schoolId, requestorId);
				await db.SaveChangesAsync();
				// Returns the entries reloaded in their saved state, not the incoming models.
				return await WebPreferenceData.GetWP_Students(students.Select(a => (long)a.ID), requestorId);
			}
		}
	}
}
