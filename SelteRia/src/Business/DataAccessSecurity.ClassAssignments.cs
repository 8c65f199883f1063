using Microsoft.EntityFrameworkCore;
using System.Data.SqlTypes;
using System.ServiceModel.Channels;
using static System.Net.Mime.MediaTypeNames;
using System.Linq;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.DBData;
using Azure.Core;
using ZenvaFen;
using Fido2NetLib;
using System.Net.Mail;

namespace SelteRia.Business
{
    public partial class DataAccessSecurity
    {
        /// <summary>
        /// Validates access to all students in the ids array, throws exception if not.
        /// Checks ODS data because student may not be in TDS data because they use another school to take the test.
        /// </summary>
        /// <param name="ids">LoginIDs to check</param>
        /// <param name="requestorId">UserId of user making the request</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static async Task ValidateStudentAccessAsync(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any())
            {
                //if admin allow regardless of db select due to performance reasons
                var isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

                if (!isAdmin)
                {
                    using var db = new TDSContext(TDSContext.ConnectionType.Primary);
                    var accessCheck = await db.SchoolPeople.Where(s => ids.Contains(s.SchoolPersonLoginID) && !db.SchoolPeople.Join(db.Users,
                        u => u.PersonID,
                        v => v.PersonID,
                        (u, v) => new { u, v })
                        .Where(p => p.v.UserID == requestorId).
                        Select(p => p.u.SchoolID).Contains(s.SchoolID)).AnyAsync();
                    if (accessCheck)
                        throw new UnauthorizedAccessException(string.Format("You do not have access to students {0}", ArrayToString(ids)));
                }
            }

        }

        /// <summary>
        /// Validates access to all schools in the ids array, this includes ALL students in user database having ANY students in the school
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="requestorId"></param>
        /// <exception cref="Exception"></exception>
        /// <exception cref="UnauthorizedAccessException"></exception>
        public static async Task ValidateSchoolAccessAsync(IEnumerable<int> ids, int requestorId)
        {
            //if admin allow regardless of db select due to performance reasons
            var isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

            if (!isAdmin)
            {
                using var db = new TDSContext(TDSContext.ConnectionType.Primary);

                var schoolIds = await db.SchoolPeople.Where(p => p.UserID == requestorId).Select(p => p.SchoolID).ToListAsync();
                var isValid = ids.Any() && ids.All(id => schoolIds.Contains(id));

                if (!isValid)
                    throw new UnauthorizedAccessException(string.Format("You do not have access to schools {0}", ArrayToString(ids)));
            }



        }

        public static async Task ValidateSessionClassAccess(IEnumerable<int> ids, int requestorId)
        {
            var isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
            if (!isAdmin)
            {
                using var db = new TDSContext(TDSContext.ConnectionType.Primary);

                if (ids.Any(id => db.SessionClasses.Any(p => p.ID == id && p.ST_ClassID != null && !db.SchoolPeople.Where(p => p.UserID == requestorId).Select(p => p.SchoolID).Contains(p.ST_Class.ST_File.SchoolID))))
                {
                    throw new UnauthorizedAccessException($"You do not have access to the ST Class {ArrayToString(ids)}");
                }
            }
        }


        public static async Task ValidateStClassAccess(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any())
            {
                //if admin allow regardless of db select due to performance reasons
                var isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
                if (!isAdmin)
                {
                    using var db = new TDSContext(TDSContext.ConnectionType.Primary);

                    if (await db.ST_Classes.Where(p => ids.Contains(p.ID) && !(from u in db.SchoolPeople
                                                                               join v in db.Users on u.PersonID equals v.PersonID
                                                                               where v.UserID == requestorId
                                                                               select u.SchoolID).Contains(p.ST_File.SchoolID)).AnyAsync())
                    {
                        throw new UnauthorizedAccessException($"You do not have access to the ST Class {ArrayToString(ids)}");
                    }
                }
            }

        }

        public static async Task ValidateTeacherDocumentAccess(IEnumerable<int> ids, int requestorId, bool isAdmin)
        {
            if (!isAdmin)
            {
                using var db = new TDSContext(TDSContext.ConnectionType.Primary);
                
                if (await db.TeacherDocuments.Where(p => ids.Contains(p.id) && !(p.UploadedByID == requestorId && (
                                (!p.IsShared && db.SchoolPeople.Where(s => s.UserID == p.UploadedByID).Select(p => p.SchoolID).Contains(
                                  (from sc in db.StudentClassAssignments
                                   join st in db.ST_Classes on sc.ST_ClassID equals st.ID
                                   join ssf in db.ST_Files on st.ST_FileID equals ssf.ID
                                   where p.StudentID == sc.StudentID
                                   select ssf.SchoolID
                               ).FirstOrDefault())) ||
                                (p.IsShared && (
                                  (from sc in db.StudentClassAssignments
                                   join st in db.ST_Classes on sc.ST_ClassID equals st.ID
                                   where (from stc in db.StudentClassAssignments
                                          where st.ID == stc.ST_ClassID
                                          select stc.StudentID).Contains(sc.StudentID) && (p.StudentID == sc.StudentID)
                                   select sc.StudentID
                            ).FirstOrDefault()) != 0
                            )
                        ))).AnyAsync())
                {
                    throw new UnauthorizedAccessException($"You do not have access to the Teacher Document {ArrayToString(ids)}");
                }
            }
        }




        /// <summary>
        /// Validates access to all ST File ids in the ids array, throws exception if not.
        /// </summary>
        /// <param name="ids">LoginIDs to check</param>
        /// <param name="requestorId">UserId of user making the request</param>
        /// <returns></returns>
        /// <exception cref="Exception"></exception>
        public static async Task ValidateStFileAccessAsync(IEnumerable<int> ids, int requestorId)
        {
            if (ids.Any())
            {
                //if admin allow regardless of db select due to performance reasons
                var isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

                if (!isAdmin)
                {
                    using var db = new TDSContext(TDSContext.ConnectionType.Primary);
                    var accessCheck = await db.ST_Files.Where(p => ids.Contains(p.ID)).Select(p => p.SchoolID)
                        .AllAsync(s => db.SchoolPeople.Where(p => p.UserID == requestorId).Select(p => p.SchoolID).Contains(s));
                    if (!accessCheck)
                        throw new Exception("You do not have access to this upload.");
                }
            }
        }

        public static async Task ValidateSchoolAccessOrAdmin(IEnumerable<int> ids, int requestorId)
        {
            //if admin allow regardless of db select due to performance reasons
            var isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);

            if (!isAdmin)
            {
                await ValidateSchoolAccessAsync(ids, requestorId);
            }
        }

        public static async Task ValidateStudentAssignmentAccess(IEnumerable<int> ids, int requestorId)
        {
            var isAdmin = await AuthenticationData.CheckHasAdmin(requestorId);
            if (!isAdmin)
            {
                using var db = new TDSContext(TDSContext.ConnectionType.Primary);

                if (await db.StudentClassAssignments.Where(p => ids.Contains(p.ID)
                    && !db.SchoolPeople.Where(p => p.UserID == requestorId).Select(s => s.SchoolID).Contains((from st in db.ST_Classes
                                                                                                              join ssf in db.ST_Files on st.ST_FileID equals ssf.ID
                                                                                                              where p.ST_ClassID == st.ID
                                                                                                              select ssf.SchoolID).FirstOrDefault()))
                    .AnyAsync())
                {
                    throw new UnauthorizedAccessException($"You do not have access to the Student Class Assignment {ArrayToString(ids)}");
                }
            }


        }

        private static string ArrayToString(IEnumerable<int> ids)
        {
            return $"{string.Join(",", ids)}";
        }
    }
}
