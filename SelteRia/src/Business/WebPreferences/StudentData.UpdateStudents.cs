/*
 * Saves edits to a batch of web-preference students. It checks the requestor's access, then hands
 * the array to `UpdateWPStudents`. It then reconciles each student's receipts and their
 * preferences against the database: rows whose ID matches are updated, rows with ID 0 are
 * inserted, and stored rows missing from the input are deleted. In CourseManager mode, every
 * subject or class difference is also written as a `CM_CourseChange` row under one batch ID per
 * student. Check-out fields go into a typed change log, a single save commits the whole context,
 * and the refreshed student list is returned.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data.SqlTypes;
using System.Linq;
using System.Reflection.Metadata.Ecma335;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.Logging;
using SelteRia.Model.WebPreferences;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using DbModel = SelteRia.DBData.Primary.Model;

namespace SelteRia.Business.WebPreferences
{
	public partial class StudentData
	{
		public static async Task<IEnumerable<WP_Student>> UpdateWP_Students(IEnumerable<WP_Student> students, int schoolId, int requestorId, bool newChangeBatch)
		{
			// An empty input skips every check and write and only fetches the list for an empty ID
			// array.
			if (students.Any())
			{
				// The access check covers every student ID before anything is written.
				await DataAccessSecurity.CheckWPStudentAccess(students.Select(s => s.ID).ToArray(), requestorId);
				await UpdateWPStudents(students.ToArray(), schoolId, requestorId);

				using (var context = new TDSContext(TDSContext.ConnectionType.Primary, false, true))
				{
					// The timeout is in seconds, so it allows up to ten minutes per command for a
					// large batch.
					context.Database.SetCommandTimeout(600);

					var changes = new TypedLogChangeSetCollection<WP_Student>();
					// The mode comes from the first student's file alone and applies to the whole
					// batch. If no file row matches, the nullable cast falls back to the enum's
					// zero value.
					var fileMode = ((WP_File.FileMode?)context.WP_Files.FirstOrDefault(a => a.ID == students.First().FileID)?.Mode).GetValueOrDefault();
					var newReceipts = new List<DbModel.WP_Receipt>();

					foreach (var student in students)
					{
						// The tracked row loaded here is what `LoggedChange` compares against and
						// what new receipts point to through their navigation property.
						var dbData = await context.WP_Students
							.Include(a => a.Student)
							.ThenInclude(a => a.Person)
							.Where(a => a.ID == student.ID)
							.FirstOrDefaultAsync();

						Guid? batchId = null;
						// Reusing a batch needs CourseManager mode and `newChangeBatch` false. The
						// newest course change for this file and student code dated after the
						// stored `CheckedOutOn` supplies its `BatchID`. Otherwise `batchId` stays
						// null until the first course change below creates it.
						if (fileMode == WP_File.FileMode.CourseManager && !newChangeBatch)
						{
							batchId = context.CM_CourseChanges
								.Where(a => a.WP_FileID == student.FileID && a.StudentCode == student.Code && a.ChangeDate > dbData.CheckedOutOn)
								.OrderByDescending(a => a.ChangeDate)
								.FirstOrDefault()?.BatchID;
						}

						// The uniqueness query checks stored, non-recycled students in the same
						// file other than this one. It runs before the empty-code check.
						if (context.WP_Students.Where(a => a.Student.Code == student.Code && a.WP_FileID == dbData.WP_FileID && a.ID != student.ID && !a.RecycledOn.HasValue).Any())
						{
							throw new InvalidInputException("The given code is currently in use by another student, please enter a unique code.");
						}
						if (string.IsNullOrEmpty(student.Code))
						{
							throw new InvalidInputException("Students must have a code");
						}
						if (student.Code.Length > 30)
						{
							throw new InvalidInputException("Student codes may only be up to 30 characters long");
						}
						if (student.FirstName?.Length > 80)
						{
							throw new InvalidInputException("Student first names may only be up to 80 characters long");
						}
						if (string.IsNullOrEmpty(student.LastName))
						{
							throw new InvalidInputException("Students must have a Family Name");
						}
						if (student.LastName.Length > 80)
						{
							throw new InvalidInputException("Student Family Names may only be up to 80 characters long");
						}

						// The change set is keyed and labelled by the student ID. Only the three
						// fields passed to `LoggedChange` below are compared and logged.
						var changeSet = new TypedLogChangeSet<WP_Student>(student.ID, student.ID.ToString(), student.ID.ToString(), student, null, null, null);
						changes.Add(changeSet);
						changeSet.LoggedChange(dbData, student, "ConfirmationRequired");
						changeSet.LoggedChange(dbData, student, "CheckedOutBy");
						// The inbound time is treated as local and converted to UTC before
						// logging. For example, 10:00 at a +10:00 offset is logged as 00:00 UTC.
						changeSet.LoggedChange(dbData, "CheckedOutOn", student.CheckedOutOn.HasValue ? DateTime.SpecifyKind(student.CheckedOutOn.Value, DateTimeKind.Local).ToUniversalTime() : null);

						// These IDs drive the receipt deletion at the end of this loop. Inbound
						// receipts with ID 0 add a 0 to the array, which matches no stored row.
						var receiptIds = student.Receipts.Select(a => a.ID).ToArray();
						var existingReceipts = context.WP_Receipts.Where(a => a.WP_StudentID.Equals(student.ID)).ToArray();

						// The inner join pairs stored receipts with inbound ones of the same ID.
						// Inbound IDs that match nothing stored are silently skipped.
						foreach (var existingReceipt in existingReceipts.Join(student.Receipts, a => a.ID, b => b.ID, (a, b) => new { Exitsing = a, Inbound = b }))
						{
							existingReceipt.Exitsing.Type = (int)existingReceipt.Inbound.Type;
							existingReceipt.Exitsing.IsManagerOverride = existingReceipt.Inbound.IsManagerOverride;
							existingReceipt.Exitsing.StudentConfirmed = existingReceipt.Inbound.StudentConfirmed;
							existingReceipt.Exitsing.AdminConfirmed = existingReceipt.Inbound.AdminConfirmed;

							// These IDs decide which stored preferences of this receipt survive
							// the removal pass below.
							var preferenceIds = existingReceipt.Inbound.Preferences.Select(a => a.ID).ToArray();
							var existingPreferences = context.WP_Preferences.Where(a => a.WP_ReceiptID.Equals(existingReceipt.Exitsing.ID)).ToArray();

							foreach (var existingPref in existingPreferences.Join(existingReceipt.Inbound.Preferences, a => a.ID, b => b.ID, (a, b) => new { Exitsing = a, Inbound = b }))
							{
								// Codes are looked up for both the stored and the inbound subject
								// and class. A missing row yields null rather than an error.
								if (fileMode == WP_File.FileMode.CourseManager)
								{
									var oldSubject = context.WP_Subjects.Include(a => a.Subject).FirstOrDefault(a => a.ID == existingPref.Exitsing.WP_SubjectID)?.Subject?.Code;
									var oldClass = context.WP_Classes.FirstOrDefault(a => a.ID == existingPref.Exitsing.WP_ClassID)?.Code;
									var newSubject = context.WP_Subjects.Include(a => a.Subject).FirstOrDefault(a => a.ID == existingPref.Inbound.SubjectID)?.Subject?.Code;
									var newClass = context.WP_Classes.FirstOrDefault(a => a.ID == existingPref.Inbound.ClassID)?.Code;

									// This records the old side. Type 1 means the subject code
									// differs and type 0 means only the class differs. For
									// example, subject "MA" staying and class "A" becoming "B"
									// gives an old-class row with type 0 here and a new-class row
									// with type 2 below.
									if ((oldSubject != null && oldSubject != newSubject) || (oldClass != null && oldClass != newClass))
									{
										// When `batchId` is still null, the assignment inside `Id`
										// creates it. That first row's `Id` therefore equals its
										// `BatchID`, and later rows get fresh Ids that share the
										// batch.
										context.CM_CourseChanges.Add(new DbModel.CM_CourseChange
										{
											Id = batchId.HasValue ? Guid.NewGuid() : (batchId = Guid.NewGuid()).Value,
											BatchID = batchId.Value,
											SchoolID = schoolId,
											WP_FileID = student.FileID,
											StudentCode = student.Code,
											SubjectCode = oldSubject ?? "",
											ClassCode = oldClass ?? "",
											Order = (short)existingPref.Exitsing.Order,
											ChangeType = oldSubject != newSubject ? (short)1 : (short)0,
											ChangeDate = DatesAndTimes.Now,
											ChangeBy = requestorId
										});
									}

									// This records the new side with type 3 when the subject code
									// differs and type 2 otherwise. It is skipped when the new
									// codes are null or unchanged.
									if ((newSubject != null && newSubject != oldSubject) || (newClass != null && newClass != oldClass))
									{
										context.CM_CourseChanges.Add(new DbModel.CM_CourseChange
										{
											Id = batchId.HasValue ? Guid.NewGuid() : (batchId = Guid.NewGuid()).Value,
											BatchID = batchId.Value,
											SchoolID = schoolId,
											WP_FileID = student.FileID,
											StudentCode = student.Code,
											SubjectCode = newSubject ?? "",
											ClassCode = newClass ?? "",
											Order = (short)existingPref.Exitsing.Order,
											ChangeType = oldSubject != newSubject ? (short)3 : (short)2,
											ChangeDate = DatesAndTimes.Now,
											ChangeBy = requestorId
										});
									}
								}

								// Every matched field is overwritten from the inbound preference,
								// and the editor and edit time are stamped.
								existingPref.Exitsing.WP_SubjectID = existingPref.Inbound.SubjectID;
								existingPref.Exitsing.WP_ClassID = existingPref.Inbound.ClassID;
								existingPref.Exitsing.WP_GroupID = existingPref.Inbound.GroupID;
								existingPref.Exitsing.WP_GroupSubjectID = existingPref.Inbound.GroupSubjectID;
								existingPref.Exitsing.Subgrid = existingPref.Inbound.Subgrid;
								existingPref.Exitsing.YesNo = existingPref.Inbound.YesNo;
								existingPref.Exitsing.Breach = existingPref.Inbound.Breach;
								existingPref.Exitsing.Response = existingPref.Inbound.Response;
								existingPref.Exitsing.GroupOrder = existingPref.Inbound.GroupOrder;
								existingPref.Exitsing.Reserve = existingPref.Inbound.Reserve;
								existingPref.Exitsing.Order = existingPref.Inbound.Order;
								existingPref.Exitsing.EditedBy = requestorId;
								existingPref.Exitsing.EditedOn = DatesAndTimes.Now;
								existingPref.Exitsing.Score = existingPref.Inbound.Score;
							}

							// Inbound preferences with ID 0 are inserted under the existing
							// receipt. Their course change uses type 2 when a class code was found
							// and type 3 otherwise.
							foreach (var existingRcpt in existingReceipt.Inbound.Preferences.Where(a => a.ID == 0L))
							{
								if (fileMode == WP_File.FileMode.CourseManager)
								{
									var subjectCode = context.WP_Subjects.Include(a => a.Subject).FirstOrDefault(a => a.ID == existingRcpt.SubjectID)?.Subject?.Code;
									var classCode = context.WP_Classes.FirstOrDefault(a => a.ID == existingRcpt.ClassID)?.Code;

									if (subjectCode != null || classCode != null)
									{
										context.CM_CourseChanges.Add(new DbModel.CM_CourseChange
										{
											Id = batchId.HasValue ? Guid.NewGuid() : (batchId = Guid.NewGuid()).Value,
											BatchID = batchId.Value,
											SchoolID = schoolId,
											WP_FileID = student.FileID,
											StudentCode = student.Code,
											SubjectCode = subjectCode ?? "",
											ClassCode = classCode ?? "",
											Order = (short)existingRcpt.Order,
											ChangeType = classCode != null ? (short)2 : (short)3,
											ChangeDate = DatesAndTimes.Now,
											ChangeBy = requestorId
										});
									}
								}

								// The receipt is linked by navigation rather than by key, so
								// Entity Framework sets the foreign key on save.
								context.WP_Preferences.Add(new DbModel.WP_Preference
								{
									WP_FileID = student.FileID,
									WP_Receipt = existingReceipt.Exitsing,
									WP_SubjectID = existingRcpt.SubjectID,
									WP_ClassID = existingRcpt.ClassID,
									WP_GroupID = existingRcpt.GroupID,
									WP_GroupSubjectID = existingRcpt.GroupSubjectID,
									Breach = existingRcpt.Breach,
									Order = existingRcpt.Order,
									GroupOrder = existingRcpt.GroupOrder,
									Reserve = existingRcpt.Reserve,
									Response = existingRcpt.Response,
									Subgrid = existingRcpt.Subgrid,
									YesNo = existingRcpt.YesNo,
									CreatedBy = requestorId,
									CreatedOn = DatesAndTimes.Now,
									EditedBy = requestorId,
									EditedOn = DatesAndTimes.Now,
									Score = existingRcpt.Score
								});
							}

							// This query reads the database, so the unsaved preferences just added
							// are not returned and are not removed.
							var removals = context.WP_Preferences.Where(a => a.WP_ReceiptID.Equals(existingReceipt.Exitsing.ID) && !preferenceIds.Contains(a.ID)).ToArray();
							foreach (var removal in removals)
							{
								if (fileMode == WP_File.FileMode.CourseManager)
								{
									var subjectCode = context.WP_Subjects.Include(a => a.Subject).FirstOrDefault(a => a.ID == removal.WP_SubjectID)?.Subject?.Code;
									var classCode = context.WP_Classes.FirstOrDefault(a => a.ID == removal.WP_ClassID)?.Code;

									// A removal is recorded as type 1 when a subject code was
									// found and type 0 otherwise. These are the same codes the old
									// side of an update uses.
									if (subjectCode != null || classCode != null)
									{
										context.CM_CourseChanges.Add(new DbModel.CM_CourseChange
										{
											Id = batchId.HasValue ? Guid.NewGuid() : (batchId = Guid.NewGuid()).Value,
											BatchID = batchId.Value,
											SchoolID = schoolId,
											WP_FileID = student.FileID,
											StudentCode = student.Code,
											SubjectCode = subjectCode ?? "",
											ClassCode = classCode ?? "",
											Order = (short)removal.Order,
											ChangeType = subjectCode != null ? (short)1 : (short)0,
											ChangeDate = DatesAndTimes.Now,
											ChangeBy = requestorId
										});
									}
								}

								context.WP_Preferences.RemoveRange(removal);
							}
						}

						// Receipts with ID 0 become new rows. Their stream, type and override flag
						// are copied from the input.
						foreach (var receipt in student.Receipts.Where(a => a.ID == 0L))
						{
							var newReceipt = new DbModel.WP_Receipt
							{
								WP_FileID = student.FileID,
								WP_Student = dbData,
								WP_StreamID = receipt.StreamID,
								Type = (int)receipt.Type,
								IsManagerOverride = receipt.IsManagerOverride,
								CreatedBy = requestorId,
								CreatedOn = DatesAndTimes.Now,
								EditedBy = requestorId,
								EditedOn = DatesAndTimes.Now
							};
							context.WP_Receipts.Add(newReceipt);
							newReceipts.Add(newReceipt);

							foreach (var preference in receipt.Preferences)
							{
								if (fileMode == WP_File.FileMode.CourseManager)
								{
									// Like the other lookups this one includes Subject so the code
									// is available when the subject exists.
									var subjectCode = context.WP_Subjects.Include(a => a.Subject).FirstOrDefault(a => a.ID == preference.SubjectID)?.Subject?.Code;
									var classCode = context.WP_Classes.FirstOrDefault(a => a.ID == preference.ClassID)?.Code;

									if (subjectCode != null || classCode != null)
									{
										context.CM_CourseChanges.Add(new DbModel.CM_CourseChange
										{
											Id = batchId.HasValue ? Guid.NewGuid() : (batchId = Guid.NewGuid()).Value,
											BatchID = batchId.Value,
											SchoolID = schoolId,
											WP_FileID = student.FileID,
											StudentCode = student.Code,
											SubjectCode = subjectCode ?? "",
											ClassCode = classCode ?? "",
											Order = (short)preference.Order,
											ChangeType = classCode != null ? (short)2 : (short)3,
											ChangeDate = DatesAndTimes.Now,
											ChangeBy = requestorId
										});
									}
								}

								// Each preference of a new receipt is attached through the
								// `newReceipt` navigation, so both are inserted together in the
								// final save.
								context.WP_Preferences.Add(new DbModel.WP_Preference
								{
									WP_FileID = student.FileID,
									WP_Receipt = newReceipt,
									WP_SubjectID = preference.SubjectID,
									WP_ClassID = preference.ClassID,
									WP_GroupID = preference.GroupID,
									WP_GroupSubjectID = preference.GroupSubjectID,
									Breach = preference.Breach,
									CreatedBy = requestorId,
									CreatedOn = DatesAndTimes.Now,
									EditedBy = requestorId,
									EditedOn = DatesAndTimes.Now,
									Order = preference.Order,
									GroupOrder = preference.GroupOrder,
									Reserve = preference.Reserve,
									Response = preference.Response,
									Subgrid = preference.Subgrid,
									YesNo = preference.YesNo,
									Score = preference.Score
								});
							}
						}

						// Stored receipts of this student whose IDs were not sent are deleted.
						// Receipts created above are not yet in the database, so the query never
						// returns them.
						context.WP_Receipts.RemoveRange(context.WP_Receipts.Where(a => a.WP_StudentID.Equals(student.ID) && !receiptIds.Contains(a.ID)));
					}

					// The change log gets this same context and is written before the save.
					await Log.LogTypedChangeSet<WP_Student>(Log.Operation.Edit, Log.DataType.WPStudent, null, null, changes, requestorId, context);
					// This one save commits every student's edits at once. An exception in any
					// iteration leaves all of this context's pending changes unsaved.
					await context.SaveChangesAsync();
				}
			}

			// The result is re-read by the input IDs after the save, so it reflects stored values
			// and generated keys rather than the inbound objects.
			return await GetWP_Student_List(students.Select(a => a.ID).ToArray(), true, requestorId);
		}
	}
}
