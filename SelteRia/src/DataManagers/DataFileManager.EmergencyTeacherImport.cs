/*
 * Replaces a calendar's emergency teachers with imported ones and returns a map from each import
 * record's key to the database ID of its saved row. Existing rows, their contact details and their
 * availabilities are deleted and committed first. The import data is then mapped to entities, and
 * only the ones with a zero ID are added before a second save. The calendar is queried again
 * afterwards so that generated IDs can be paired with import records by teacher code.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using OfficeOpenXml;
using System.Xml.Serialization;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model.IOMapping;
using ZenvaFen;

namespace SelteRia.DataManagers
{
    public abstract partial class DataFileManager<T, U> : TypedFileManager<T> where T : Model.DataFile where U : DataFileReaderWriter
    {
        protected async Task<Dictionary<Guid, int>> ProcessImportEmergencyTeachers(IEnumerable<Model.IOMapping.EmergencyTeacher> importData, int calendarId)
        {
            var emTeacherIdLookup = new Dictionary<Guid, int>();
            using (var db = new DBData.Primary.TDSContext(DBData.Primary.TDSContext.ConnectionType.Primary, false, false))
            {
                // Materialised with ToArray so that every removal below works on the same fixed
                // set of teachers.
                var existingEmTeachers = db.DO_EmergencyTeachers.Where(p => p.CalendarID == calendarId).ToArray();
                if (existingEmTeachers.Any())
                {
                    // The address, email and number records are captured before their join rows
                    // are removed, so both the links and the records they point to can be deleted.
                    var address = existingEmTeachers.SelectMany(a => a.Teacher.Person.PersonAddresses, (a, b) => b.Address).ToArray();
                    var emailAd = existingEmTeachers.SelectMany(a => a.Teacher.Person.PersonEmailAddresses, (a, b) => b.EmailAddress).ToArray();
                    var phoneNb = existingEmTeachers.SelectMany(a => a.Teacher.Person.PersonNumbers, (a, b) => b.Number).ToArray();
                    db.PersonAddresses.RemoveRange(existingEmTeachers.SelectMany(a => a.Teacher.Person.PersonAddresses, (a, b) => b));
                    db.PersonEmailAddresses.RemoveRange(existingEmTeachers.SelectMany(a => a.Teacher.Person.PersonEmailAddresses, (a, b) => b));
                    db.PersonNumbers.RemoveRange(existingEmTeachers.SelectMany(a => a.Teacher.Person.PersonNumbers, (a, b) => b));
                    db.Addresses.RemoveRange(address);
                    db.EmailAddresses.RemoveRange(emailAd);
                    db.Numbers.RemoveRange(phoneNb);
                    db.DO_EmergencyTeacherAvailabilities.RemoveRange(existingEmTeachers.SelectMany(a => a.DO_EmergencyTeacherAvailabilities, (a, b) => b));
                    db.DO_EmergencyTeachers.RemoveRange(existingEmTeachers);
                }
                // Runs even when nothing was removed, and commits the deletions before the import
                // entities are built and added.
                await db.SaveChangesAsync();
                var importEmTeachers = Model.IOMapping.EmergencyTeacher.Map(importData, DataContainer.SchoolID, calendarId, UserContext);
                if (importEmTeachers.Any())
                {
                    // A zero ID marks a contact record as new, so records that already exist are
                    // not inserted again.
                    var impAddresses = importEmTeachers.SelectMany(a => a.Teacher.Person.PersonAddresses, (a, b) => new { a, b }).Where(a => a.b.Address.ID == 0).Select(a => a.b.Address).ToArray();
                    var impEmailAdrs = importEmTeachers.SelectMany(a => a.Teacher.Person.PersonEmailAddresses, (a, b) => new { a, b }).Where(a => a.b.EmailAddress.ID == 0).Select(a => a.b.EmailAddress).ToArray();
                    var impPhoneNbrs = importEmTeachers.SelectMany(a => a.Teacher.Person.PersonNumbers, (a, b) => new { a, b }).Where(a => a.b.Number.ID == 0).Select(a => a.b.Number).ToArray();
                    // Only teachers whose TeacherID is zero are new, so only their SchoolPeople
                    // rows are added.
                    db.SchoolPeople.AddRange(importEmTeachers.Where(a => a.Teacher.TeacherID == 0).SelectMany(a => a.Teacher.Person.SchoolPeople, (a, b) => b));
                    db.DO_EmergencyTeachers.AddRange(importEmTeachers.Where(a => a.Id == 0));
                    db.Addresses.AddRange(impAddresses);
                    db.EmailAddresses.AddRange(impEmailAdrs);
                    db.Numbers.AddRange(impPhoneNbrs);
                    db.PersonAddresses.AddRange(impAddresses.SelectMany(a => a.PersonAddresses, (a, b) => b));
                    db.PersonEmailAddresses.AddRange(impEmailAdrs.SelectMany(a => a.PersonEmailAddresses, (a, b) => b));
                    db.PersonNumbers.AddRange(impPhoneNbrs.SelectMany(a => a.PersonNumbers, (a, b) => b));
                    await db.SaveChangesAsync();
                    // Queried again after the save so that the generated Id values are available.
                    var newEmTeachers = db.DO_EmergencyTeachers.Where(p => p.CalendarID == calendarId).ToArray();
                    // The join is on teacher code, so a code that matches several saved rows
                    // produces several pairs.
                    foreach (var item in importData.Join(newEmTeachers, p => p.Code, q => q.Teacher.Code, (p, q) => new { TeacherKey = p.EmergencyTeacherID, ID = q.Id }))
                    {
                        // Only the first pair for each key is kept. For example, if key K pairs
                        // with saved rows 5 and 9, the lookup holds K→5.
                        if (!emTeacherIdLookup.ContainsKey(item.TeacherKey))
                        {
                            emTeacherIdLookup.Add(item.TeacherKey, item.ID);
                        }
                    }
                }
            }
            // Empty when the mapping yields no teachers.
            return emTeacherIdLookup;
        }
    }
}
