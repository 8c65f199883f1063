/*
 * Creates a school in the authentication store and, for the requestor IDs that qualify, seeds that
 * school's own database with its starting data. AddSchool saves the authentication row first,
 * which yields the SchoolID that every seed call then uses. The work on the school database runs
 * inside a snapshot transaction that is committed at the end. The school object passed in is
 * returned with its ID set to the new SchoolID.
 */
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Primary;
using SelteRia.Model;
using SelteRia.Model.Email;
using SelteRia.SortingAndFiltering;
using System.Diagnostics;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SelteRia.Definitions;

namespace SelteRia.Business
{
    public partial class SchoolData
    {
        /// <summary>
        /// When schoolId is given, it becomes the ID of the school row written to the school
        /// database. It may differ from the generated SchoolID that the seed calls receive.
        /// </summary>
        public static async Task<DBData.Primary.Model.School> AddSchool(string dbName,
            DBData.Primary.Model.School school,
            int requestorId,
            int? schoolId = null)
        {
            using (var ctx = await AuthContext.GetContext())
            using (var singleDbCtx = new TDSContext(dbName))
            using (var transaction = singleDbCtx.Database.BeginTransaction(System.Data.IsolationLevel.Snapshot))
            {
                // SchoolID starts at 0, and its stored value is read back after SaveChangesAsync.
                var schoolData = new School()
                {
                    SchoolID = 0,
                    Domain = school.AuthenticationDomain,
                    Name = school.Name,
                    SchoolKey = school.Key,
                    CreatedBy = requestorId,
                    Database = dbName,
                    AuthenticationMode = (School.AuthenticationModes)school.AuthenticationMode,
                    Timezone = school.Timezone,
                    RequireTwoFactor = school.RequireTwoFactor,
                    RequireTwoFactorFido2 = school.RequireTwoFactorFido2
                };

                await ctx.Schools.AddAsync(schoolData);
                // This save must come before the seed calls, because they all pass
                // schoolData.SchoolID.
                await ctx.SaveChangesAsync();

                // For any other requestorId, meaning below zero and not -7, nothing is seeded and
                // only the authentication row is created.
                if (requestorId >= 0 || requestorId == -7) //school to be created is to a customer after trial or a customer moving to a separate db
                {
                    if (schoolId != null)
                    {
                        singleDbCtx.Schools.Add(new DBData.Primary.Model.School()
                        {
                            ID = (int)schoolId,
                            Key = school.Key,
                            AuthenticationDomain = school.AuthenticationDomain,
                            Name = school.Name,
                            ExpiryMonth = school.ExpiryMonth,
                            Status = school.Status,
                            Timezone = school.Timezone,
                            LogoFile = school.LogoFile,
                            SupportAccess = school.SupportAccess,
                            AuthenticationMode = school.AuthenticationMode,
                            RequireTwoFactor = school.RequireTwoFactor,
                            RequireTwoFactorFido2 = school.RequireTwoFactorFido2
                        });
                        await singleDbCtx.SaveChangesAsync();
                    }

                    await singleDbCtx.SeedNvp(schoolData.SchoolID, requestorId);
                    await singleDbCtx.SeedUserTypeLookup(schoolData.SchoolID, requestorId);

                    await singleDbCtx.SeedConfiguration(schoolData.SchoolID, requestorId);
                    await singleDbCtx.SeedOrganisationalUnits(schoolData.SchoolID, requestorId);

                    await singleDbCtx.SeedFindCollections(schoolData.SchoolID, requestorId);

                    // The administrator is added here, but it is saved only by the final
                    // SaveChangesAsync together with the update row.
                    var admin = DBData.Primary.Model.Administrator.New(requestorId);
                    singleDbCtx.Administrators.Add(admin);

                    await singleDbCtx.SeedPeriodTemplate(schoolData.SchoolID, school.ExpiryMonth);
                    await singleDbCtx.SeedClassroomTechnology(schoolData.SchoolID);

                    await singleDbCtx.SeedTimetableDescriptor(schoolData.SchoolID, school.ExpiryMonth);
                    await singleDbCtx.SeedTimetableDescriptorV3(schoolData.SchoolID, school.ExpiryMonth, requestorId);

                    await singleDbCtx.SeedMasterTimetable(schoolData.SchoolID);

                    // Expiry, CreatedOn and EditedOn all take the server's local time from
                    // DateTime.Now.
                    var update = new DBData.Primary.Model.Update()
                    {
                        Version = "3.2.0.0",
                        UpdateClient = false,
                        Forced = false,
                        Beta = false,
                        Visible = true,
                        Health = false,
                        Expiry = DateTime.Now,
                        Scheduled = true,
                        UpdateService = false,
                        CreatedBy = admin.ID,
                        EditedBy = admin.ID,
                        CreatedOn = DateTime.Now,
                        EditedOn = DateTime.Now
                    };
                    singleDbCtx.Updates.Add(update);
                    await singleDbCtx.SaveChangesAsync();
                }

                // Commit runs in both branches. A call that seeds nothing still completes the
                // transaction, which then holds no writes.
                transaction.Commit();

                // SchoolID is cast to int. The caller's own school object is changed and returned.
                school.ID = (int)schoolData.SchoolID;
                return school;
            }
        }


    }
}
