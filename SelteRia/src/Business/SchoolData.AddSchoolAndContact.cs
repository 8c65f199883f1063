/*
 * Registers a new school in both the authentication store and a named school database, and reads
 * one school contact by id. AddSchool saves an authentication row and notifies Migrate when no
 * schoolId is given, or reuses the given id. It then opens a transaction on the named database and
 * inserts the school under that same id, followed by its default folders, setting, subscription
 * and campus limit. A failure at any of these steps rolls the transaction back. GetSchoolContact
 * runs an access check, then joins people to school contact rows.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SelteRia.Business;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model;
using ZenvaFen;

namespace SelteRia.Business
{
    public partial class SchoolData
    {
        #region CRUD Methods

        #region School

        public static async Task<School> AddSchool(School school, string dbName, int requestorId, int? schoolId = null)
        {
            // Only a null timezone is replaced, so an empty string is kept as is.
            if (school.Timezone is null)
                school.Timezone = "AUS Eastern Standard Time"; // set Australia EST default

            // If schoolId has value, the school is already existing in trafex, just add school detail in TDS DB
            var authSchool = new DBData.Authentication.Model.School()
            {
                Name = school.Name,
                SchoolKey = school.Key,
                Database = dbName,
                Timezone = school.Timezone,
                SupportAccess = true
            };

            // Otherwise create school in trafex
            if (schoolId == null)
            {
                using var authContext = await DBData.Authentication.AuthContext.GetContext();

                // The row must be saved before SchoolID is read for the Migrate call and for the
                // school's ID further down.
                await authContext.Schools.AddAsync(authSchool);
                await authContext.SaveChangesAsync();

                // Let the Migrate process know that the new school is ready to be added in the primary database
                await Migrate.NewSchoolCreateComplete((int)authSchool.SchoolID);
            }
            else
                authSchool.SchoolID = schoolId.Value;

            using var context = new TDSContext(dbName, true);
            using var transaction = context.Database.BeginTransaction();
            try
            {
                // Copying the authentication SchoolID means both stores refer to the school by one
                // id.
                school.ID = (int)authSchool.SchoolID;
                // When DisplayName is null, it falls back to Name.
                school.DisplayName = school.DisplayName ?? school.Name;
                context.Schools.Add(school);
                await context.SaveChangesAsync();

                // Each helper receives the same context, so its writes go through the open
                // transaction and are undone along with the school insert if a later step throws.
                await AddFolder(school.ID, "Recycled", false, false, true, context, requestorId, null);
                await AddFolder(school.ID, "Root", false, false, false, context, requestorId, "projectFolder");
                await AddFolder(school.ID, "Daily Organiser", false, true, false, context, requestorId, "dailyOrganiserFolder");
                await AddFolder(school.ID, "Published Timetables", true, true, false, context, requestorId, "publishedTimetablesFolder");
                await AddFolder(school.ID, "Integration Timetables", false, false, false, context, requestorId, "integrationTimetablesFolder");

                await AddSetting(school.ID, "AllowSupportAccess", "true", context);
                await AddSubscription(school.ID, "Timetabling Solutions Authentication", requestorId, context);
                await AddDefaultCampusLimit(school.ID, "CampusLimit", context);

                // Nothing is committed until every default record has been added.
                await transaction.CommitAsync();
            }
            catch (Exception ex)
            {
                await transaction.RollbackAsync();

                // This rethrows the original exception with its stack trace preserved, rather than
                // wrapping it.
                ExceptionDispatchInfo.Capture(ex).Throw();
            }
            finally
            {
                // The connection is closed after both commit and rollback.
                await context.Database.CloseConnectionAsync();
            }

            return school;
        }

        #endregion

        #region TDS_Contact

        /// <summary>
        /// Gets school contact matching the specific contactId.
        /// </summary>
        /// <param name="contactId">Specific contacts unique ID to get.</param>
        /// <param name="requestorId">User ID of the requestor.</param>
        /// <returns>School contact details.</returns>
        /// <exception cref="Exception">Exception is thrown if no contact is matched to the provided contactId.</exception>
        public async Task<TDS_Contact> GetSchoolContact(int contactId, int requestorId)
        {
            // The access check runs before any query is built.
            await DataAccessSecurity.CheckContactAccess(contactId, requestorId);

            TDS_Contact result = null;

            using var db = new TDSContext(TDSContext.ConnectionType.Primary);

            // People.ID is matched to SchoolContacts.ContactID, so a person with several school
            // contact rows produces several joined rows.
            var contactLookup = db.People.Join(db.SchoolContacts, x => x.ID, x => x.ContactID, (contactPerson, schoolContacts) => new { contactPerson, schoolContacts })
                .Where(x => x.contactPerson.ID == contactId);

            if (contactLookup.Any())
            {
                // Take(1) keeps Single from throwing when the join yields more than one row. Which
                // row is used is not ordered.
                var contactPerson = contactLookup.Take(1).Single();
                result = new TDS_Contact(contactPerson.contactPerson, contactPerson.schoolContacts);
            }
            else
            {
                // This is also reached when the person exists but has no school contact row,
                // because the inner join drops them.
                throw new Exception("Error: School contact not found.");
            }

            return result;
        }

        #endregion

        #endregion
    }
}
