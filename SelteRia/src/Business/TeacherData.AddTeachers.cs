/*
 * Reads and creates teachers for one school in the primary database, and creates login accounts in
 * the separate authentication database for teachers flagged as users. GetTeacherListForCodes
 * returns active teachers that match a set of codes. AddTeachers first validates the whole batch
 * and saves the auth users, so that their generated IDs can be copied into primary-database user
 * rows. It then saves each teacher with its person, contacts and school links, writes the new IDs
 * back onto the caller's objects, logs the additions and renumbers the school's teachers through
 * UpdateOrders.
 */
namespace SelteRia.Business;

using AutoMapper.Execution;
using AutoMapper.Internal;
using Fido2NetLib.Objects;
using HtmlAgilityPack;
using ITfoxtec.Identity.Saml2;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Query;
using Newtonsoft.Json;
using Org.BouncyCastle.Security;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model;
using ZenvaFen.Security;
using ZenvaFen.Security.Errors;
using static SelteRia.Logging.Log;
using Teacher = SelteRia.Model.Teacher;

public partial class TeacherData
{
	/// <summary>
	/// Returns only teachers linked to schoolId that are not recycled, deleted or archived. Codes
	/// with no match are skipped, so an empty codes list gives an empty result.
	/// </summary>
	public static async Task<IEnumerable<Teacher>> GetTeacherListForCodes(IEnumerable<string> codes, int schoolId, int requestorId)
	{
		// Access to the school is checked before any context is opened.
		await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

		using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
			return await ctx.SchoolTeachers
				.Include(a => a.Teacher.Person.PersonNumbers)
				.ThenInclude(a => a.Number)
				.Include(a => a.Teacher.Person.PersonAddresses)
				.ThenInclude(a => a.Address)
				.Include(a => a.Teacher.Person.PersonEmailAddresses)
				.ThenInclude(a => a.EmailAddress)
				.Include(a => a.Teacher.Person.Users)
				.Where(a => a.SchoolID == schoolId && !a.Teacher.RecycledOn.HasValue && !a.Teacher.IsDeleted && !a.Teacher.IsArchived && codes.Contains(a.Teacher.Code))
				.Select(a => a.Teacher)
				.Select(Teacher.Projection)
				.ToArrayAsync();
	}


	/// <summary>
	/// Adds the batch and returns the same input objects, now carrying the generated ID, PersonID,
	/// contact IDs, IsUser, UserID and, where renumbered, Order.
	/// </summary>
	public static async Task<IEnumerable<Teacher>> AddTeachers(IEnumerable<Teacher> items, int schoolId, int requestorId)
	{
		await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

		using (var ctx = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary))
		using (var ctx2 = await DBData.Authentication.AuthContext.GetContext())
		{
			#region Data Checks

			// No teachers added already have an id
			if (items.Any(a => a.ID > 0))
				throw new InvalidInputException("Existing records cannot be added, they must be updated");

			// All teachers have codes
			if (items.Any(a => string.IsNullOrWhiteSpace(a.Code)))
				throw new InvalidInputException("Each teacher must have a code with at least 1 characters");

			// All teachers have last names
			if (items.Any(a => string.IsNullOrWhiteSpace(a.LastName)))
				throw new InvalidInputException("Each teacher must have a last name with at least 1 characters");

			// All teachers have unique code in request
			var codes = items.Select(a => a.Code).ToArray();
			// Codes are grouped by plain string equality, so ["AB", "AB"] fails while "AB" and
			// "ab" both pass.
			if (codes.GroupBy(a => a).Any(a => a.Count() > 1))
				throw new InvalidInputException("Each teacher must have a unique code");

			// All teachers have unique codes already in the DB
			if (await ctx.Teachers
				.Where(a => a.SchoolTeachers.Any(b => b.SchoolID == schoolId) && !a.IsDeleted && !a.IsArchived)
				.AnyAsync(a => codes.Contains(a.Code)))
				throw new InvalidInputException("Each teacher must have a unique code");

			// All teachers that are marked as users have at least 1 email
			if (items.Any(a => a.IsUser && !a.Emails.Any(b => !string.IsNullOrWhiteSpace(b.Address))))
				throw new InvalidInputException("Each teacher with a user account must have at least one email address");
			#endregion

			// Maps each input teacher to the entity built from it, so that the IDs generated by
			// SaveChangesAsync can be copied back afterwards.
			var results = new Dictionary<Teacher, DBData.Primary.Model.Teacher>();

			// Every new primary user gets one membership per role found here. If neither role name
			// exists, the users are created with no roles.
			var teacherRoles = await ctx.UserRoles.Where(a => a.Name == "Teacher" || a.Name == "Users").ToArrayAsync();
			var authUsers = new List<SelteRia.DBData.Authentication.Model.User>();
			var primaryUsers = new List<DBData.Primary.Model.User>();

			foreach (var item in items.Where(i => i.IsUser))
			{
				// The username is the first email marked Primary, or else the first email. If
				// nothing is primary and the first email is blank, this throws even when a later
				// email is filled in.
				var username = (item.Emails.FirstOrDefault(a => a.Primary) ?? item.Emails.First()).Address;
				if (string.IsNullOrWhiteSpace(username))
					throw new InvalidInputException("This teacher does not have a valid email address to use as a username");

				// Each account gets a fresh salt from Security and a random GUID string as its
				// password, and is linked to this school only.
				authUsers.Add(new()
				{
					Username = username,
					EmailAddress = username,
					Title = "",
					WorkTitle = "",
					FirstName = item.FirstName,
					MiddleName = item.MiddleName,
					LastName = item.LastName,
					Gender = item.Gender,
					PasswordSalt = Security.GetNewUserSalt(),
					Password = Guid.NewGuid().ToString(),
					FailAttempts = 0,
					Active = true,
					Locked = false,
					ProfilePicture = "",
					Schools = [new() { SchoolID = schoolId }]
				});
			}

			List<string> newUserName = authUsers.Select(s => s.Username).ToList();

			// Two user teachers who share the same chosen email fail here, before anything is
			// written.
			if (newUserName.GroupBy(a => a).Any(a => a.Count() > 1))
				throw new InvalidInputException("Each teacher with a user account must have a unique username");

			// Names already taken in the authentication database are collected so that all of them
			// can be reported in one message.
			List<string> existingUserNames = await ctx2.Users
				.Where(u => newUserName.Contains(u.Username))
				.Select(u => u.Username)
				.ToListAsync();

			if (existingUserNames.Any())
			{
				string duplicates = string.Join(", ", existingUserNames);
				throw new InvalidInputException("The following username already exist: " + duplicates);
			}

			// The auth users are saved here, before any primary-database work, so that UserID is
			// populated for the mapping loop below.
			await ctx2.Users.AddRangeAsync(authUsers);
			await ctx2.SaveChangesAsync();

			foreach (var authUser in authUsers)
			{
				primaryUsers.Add(new()
				{
					UserID = (int)authUser.UserID, // Map the ID
					Username = authUser.Username,
					Password = authUser.Password,
					PasswordSalt = authUser.PasswordSalt,
					CreatedOn = DateTime.UtcNow,
					CreatedBy = requestorId,
					EditedOn = DateTime.UtcNow,
					EditedBy = requestorId,
					UserRole_Memberships = teacherRoles
						.Select(a => new DBData.Primary.Model.UserRole_Membership { UserRoleID = a.ID })
						.ToArray(),
				});
			}

			// Keyed by username so each teacher can find the user built from the same email.
			// Usernames are already proven unique, so ToDictionary cannot hit a duplicate key
			// here.
			var usernameToUser = primaryUsers.ToDictionary(u => u.Username);

			// Scheduling fields the input does not carry are set to zero, false or Guid.Empty.
			// Both Number and Order take item.Order, and the user is found again by the same
			// primary-or-first email rule.
			foreach (var item in items)
			{
				// Insert the data into the DB
				var newTeacher = new DBData.Primary.Model.Teacher
				{
					Code = item.Code,
					ProposedLoad = item.ProposedLoad,
					ActualLoad = item.ActualLoad,
					CycleLimit = item.CycleLimit,
					OverallLimit = item.OverallLimit,

					ProposedAllotment = 0,
					DaysUnavailable = 0,
					PeriodsUnavailable = 0,
					MaxYDLoad = 0,
					FinalLoad = 0,
					Priority = 0,
					Uncounted = 0,
					PeriodsOff = false,
					ConsecutivePeriods = false,
					Eligible = false,
					Key = Guid.Empty,

					Number = item.Order,
					Order = item.Order,

					Person = new()
					{
						Title = item.Title,
						FirstName = item.FirstName,
						MiddleName = item.MiddleName,
						LastName = item.LastName,
						Gender = item.Gender,

						PersonAddresses = item.Addresses.Select(a => new DBData.Primary.Model.PersonAddress
						{
							Address = new()
							{
								Line1 = a.Line1,
								Line2 = a.Line2,
								City = a.City,
								State = a.State,
								Country = a.Country,
								Postcode = a.Postcode,
								CreatedOn = DateTime.UtcNow,
								CreatedBy = requestorId,
								EditedOn = DateTime.UtcNow,
								EditedBy = requestorId
							}
						}).ToList(),
						PersonEmailAddresses = item.Emails.Select(a => new DBData.Primary.Model.PersonEmailAddress
						{
							EmailAddress = new()
							{
								Address = a.Address,
								Primary = a.Primary,
								CreatedOn = DateTime.UtcNow,
								CreatedBy = requestorId,
								EditedOn = DateTime.UtcNow,
								EditedBy = requestorId
							}
						}).ToList(),
						PersonNumbers = item.Numbers.Select(a => new DBData.Primary.Model.PersonNumber
						{
							Number = new()
							{
								Type = (int)a.Type,
								PhoneNumber = a.Number,
								CreatedOn = DateTime.UtcNow,
								CreatedBy = requestorId,
								EditedOn = DateTime.UtcNow,
								EditedBy = requestorId
							}
						}).ToList(),

						SchoolPeople = [new() { SchoolID = schoolId }],
						// If the current teacher is a user get the generated UserID
						Users = !item.IsUser ? [] : [usernameToUser[(item.Emails.FirstOrDefault(a => a.Primary) ?? item.Emails.First()).Address]],

						CreatedOn = DateTime.UtcNow,
						CreatedBy = requestorId,
						EditedOn = DateTime.UtcNow,
						EditedBy = requestorId,
					},

					SchoolTeachers = [new() { SchoolID = schoolId }],

					CreatedOn = DateTime.UtcNow,
					CreatedBy = requestorId,
					EditedOn = DateTime.UtcNow,
					EditedBy = requestorId
				};
				// Rejects a teacher whose linked user ended up with a blank username.
				if(newTeacher.Person.Users.Any() && string.IsNullOrWhiteSpace(newTeacher.Person.Users.First().Username))
					throw new InvalidInputException("This teacher does not have a valid email address to use as a username");

				results.Add(item, newTeacher);
				ctx.Teachers.Add(newTeacher);
			}

			// A single save inserts every teacher together with its person, contacts, school links
			// and user rows.
			await ctx.SaveChangesAsync();

			// Update the teacher IDs in the returned results
			foreach (var result in results)
			{
				// Copies the generated keys back onto the input object that produced each entity.
				result.Key.ID = result.Value.TeacherID;
				result.Key.PersonID = result.Value.PersonID;
				// Each input address takes the ID of the first saved address with the same Line1.
				// Emails and numbers below are matched the same way, by Address and by
				// PhoneNumber.
				foreach (var address in result.Key.Addresses)
					address.ID = result.Value.Person.PersonAddresses
						.First(a => a.Address.Line1 == address.Line1)
						.AddressID;
				foreach (var email in result.Key.Emails)
					email.ID = result.Value.Person.PersonEmailAddresses
						.First(a => a.EmailAddress.Address == email.Address)
						.EmailAddressID;
				foreach (var number in result.Key.Numbers)
					number.ID = result.Value.Person.PersonNumbers
						.First(a => a.Number.PhoneNumber == number.Number)
						.NumberID;
				// IsUser and UserID are recomputed from the saved user rows, ignoring any marked
				// deleted.
				result.Key.IsUser = result.Value.Person.Users.Any(a => !a.IsDeleted);
				result.Key.UserID = result.Value.Person.Users.FirstOrDefault(a => !a.IsDeleted)?.UserID;
			}
		}

		// Log the changes
		await Log.MultiLog(Log.Operation.Add, Log.DataType.Teacher, "ID", "{FirstName} {LastName}", "Code", "Code", items, requestorId);

		// Runs after the context is disposed. It renumbers every teacher in the school, and for
		// any of these items whose position changes it sets Order to the new position.
		await UpdateOrders(schoolId, requestorId, items);

		return items;
	}
}
