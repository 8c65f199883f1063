using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using SelteRia.DataManagers;
using SelteRia.FileIO.ReaderWriters;
using SelteRia.Model;
using SelteRia.Model.Users;
using User = SelteRia.Model.User;
using EmailAddress = SelteRia.Model.EmailAddress;

namespace SelteRia.Business
{
    public partial class UserData
    {
        public static async Task<NORLAVEX_ImportLog> ImportFromTDF(int schoolId, int tdfId, int requestorId, User_ImportOptions options, Guid authenticationSession, ILogger logger)
        {
            var tdfData = FileManager.GetTDF(tdfId, requestorId, logger, authenticationSession);
            var readerWriter = await tdfData.GetReaderWriter(); ;
            var result = new NORLAVEX_ImportLog();

            if (options.ImportTeachers)
            {
                // The email doubles as the username and the primary address. An empty mobile gives
                // an empty number list rather than a blank entry.
                var tResult = await ImportUsers(
                    readerWriter.ReadTeachers().Select(a => new User() { Username = a.Email, Title = a.Title, FirstName = a.FirstName, MiddleName = a.MiddleName, LastName = a.LastName, Emails = new List<EmailAddress>() { new EmailAddress() { Primary = true, Address = a.Email } }, Numbers = (String.IsNullOrEmpty(a.Mobile) ? new PhoneNumber[] { } : new List<PhoneNumber>() { new PhoneNumber() { Type = NORLAVEX_Number.NumberType.Mobile, Number = a.Mobile } }), Gender = a.Gender, Addresses = new StreetAddress[] { }, TeacherCode = a.Code }),

                    schoolId, User.UserType.Teacher, requestorId);

                result.UpsertCounts.AddRange(tResult.UpsertCounts);
                result.SkippedItems.AddRange(tResult.SkippedItems);
            }

            if (options.ImportStudents)
            {
                // Same mapping as for teachers, but the file code goes to StudentCode.
                var tResult = await ImportUsers(
                    readerWriter.ReadStudents().Select(a => new User() { Username = a.Email, Title = a.Title, FirstName = a.FirstName, MiddleName = a.MiddleName, LastName = a.LastName, Emails = new List<EmailAddress>() { new EmailAddress() { Primary = true, Address = a.Email } }, Numbers = (String.IsNullOrEmpty(a.Mobile) ? new PhoneNumber[] { } : new List<PhoneNumber>() { new PhoneNumber() { Type = NORLAVEX_Number.NumberType.Mobile, Number = a.Mobile } }), Gender = a.Gender, Addresses = new StreetAddress[] { }, StudentCode = a.Code }),

                    schoolId, User.UserType.Student, requestorId);

                result.UpsertCounts.AddRange(tResult.UpsertCounts);
                result.SkippedItems.AddRange(tResult.SkippedItems);
            }


            return result;
        }
    }
}
