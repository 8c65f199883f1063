/*
 * Reads and writes the timetable teachers of a timetabling file, together with each teacher's
 * faculty links and unavailable periods. Every method that reaches the database first awaits an
 * access check, then opens its own TDSContext that lasts only for that call, so no state is kept
 * between calls. Adds and updates check each item's code and names, and they either throw or, when
 * a consumption id and a logger are both given, log the bad item and skip it. Adds and deletes
 * then renumber Teacher.Order across the affected files to run 1..n. Recycle and restore only
 * stamp or clear the RecycledOn and RecycledBy fields, and the single-item methods wrap the plural
 * ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using SelteRia.DBData.Primary;
using SelteRia.Logging;
using SelteRia.Model.Timetabling;
using ZenvaFen;

namespace SelteRia.Business.Timetabling
{
    public class TeacherData
    {

        #region count

        /// <summary>
        /// Counts every TT_Teachers row in the file, recycled ones included, because the query has
        /// no RecycledOn filter; a file with no teachers yields 0.
        /// </summary>
        public static async Task<int> GetTT_TeacherCount(int fileId, int requestorId)
        {

            //check the security before making any calls
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

            int result = 0;

            using (TDSContext db = new(TDSContext.ConnectionType.Primary, false, false))
            {
                result = await db.TT_Teachers.Where(p => p.TT_FileID.Equals(fileId)).CountAsync();
            }

            return result;
        }

        #endregion count

        #region Retreive

        /// <summary>
        /// Returns one file's teachers ordered by Teacher.Order, each with its faculty links and
        /// unavailable periods attached. Teachers are never filtered by RecycledOn. For the links,
        /// notRecycled=true makes the filter pass every row, and false keeps only links with no
        /// RecycledOn.
        /// </summary>
        public static async Task<IEnumerable<TT_Teacher>> GetTT_Teacher_List(int fileId, bool notRecycled, int requestorId, int? page = null, int? pageSize = null)
        {

            //check the security before making any calls
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

            List<TT_Teacher> result = new();

            using (TDSContext db = new(TDSContext.ConnectionType.Primary, false, false))
            {
                // Links are grouped per TT_TeacherID before the join, so each teacher meets at
                // most one group row and stays a single output row.
                var teacherFacultiesQuery = db.TT_TeacherFaculties
                    .Where(p => notRecycled || !p.RecycledOn.HasValue)
                    .Where(p => p.TT_FileID.Equals(fileId))
                    .GroupBy(p => p.TT_TeacherID)
                    .Select(p => new
                    {
                        TT_TeacherID = p.Key,
                        Arr = p.ToArray()
                    });

                // Same grouping as the faculty query, applied to unavailable periods, so the
                // second outer join also adds no rows.
                var unavailablesQuery = db.TT_TeacherUnavailables
                   .Where(p => notRecycled || !p.RecycledOn.HasValue)
                   .Where(p => p.TT_FileID.Equals(fileId))
                   .GroupBy(p => p.TT_TeacherID)
                   .Select(p => new
                   {
                       TT_TeacherID = p.Key,
                       Arr = p.ToArray()
                   });

                // Ordering is applied before the joins so the result follows Teacher.Order.
                var ttTeacherQuery = db.TT_Teachers
                    .Where(p => p.TT_FileID.Equals(fileId))
                    .OrderBy(p => p.Teacher.Order)
                    .Join(db.Teachers,
                        p => p.TeacherID,
                        q => q.TeacherID,
                        (p, q) => new
                        {
                            TT_Teacher = p,
                            Teacher = q,
                            q.Person
                        })
                    .GroupJoin(teacherFacultiesQuery,
                        p => p.TT_Teacher.ID,
                        q => q.TT_TeacherID,
                        (p, q) => new { p, q })
                    .SelectMany(p => p.q.DefaultIfEmpty(), (p, q) => new
                    {
                        p.p.TT_Teacher,
                        p.p.Teacher,
                        p.p.Person,
                        TeacherFaculites = q.Arr
                    })
                    .GroupJoin(unavailablesQuery,
                        p => p.TT_Teacher.ID,
                        q => q.TT_TeacherID,
                        (p, q) => new { p, q })
                    .SelectMany(p => p.q.DefaultIfEmpty(), (p, q) => new
                    {
                        p.p.TT_Teacher,
                        p.p.Teacher,
                        p.p.Person,
                        p.p.TeacherFaculites,
                        TeacherUnavailables = q.Arr
                    })
                    .Select(p => new
                    {
                        p.TT_Teacher,
                        TT_TeacherFaculties = p.TeacherFaculites,
                        TT_TeacherUnavailables = p.TeacherUnavailables,
                    });

                // Paging applies only when both values are given, page is at least 1 and pageSize
                // is at most 10000; otherwise every row is returned. Example: page 3 with pageSize
                // 20 skips 40 rows and takes rows 41 to 60. Page 1 with pageSize 0 passes the
                // check and returns nothing.
                if (page.HasValue && pageSize.HasValue && page > 0 && pageSize <= 10000)
                {
                    ttTeacherQuery = ttTeacherQuery
                    .Skip((page.Value - 1) * pageSize.Value)
                    .Take(pageSize.Value);
                }

                // The query runs here, inside the context; the loop below only maps the rows in
                // memory.
                var query2 = ttTeacherQuery.ToArray();

                foreach (var row in query2)
                {
                    // The model object comes from the stored row, and its Faculties and
                    // Unavailables collections are filled from the grouped arrays.
                    TT_Teacher item = new(row.TT_Teacher);

                    // The array is null when the outer join found no group for this teacher,
                    // meaning it has no links that passed the recycle filter.
                    if (row.TT_TeacherFaculties != null)
                    {
                        foreach (var tf in row.TT_TeacherFaculties)
                        {
                            item.Faculties.Add(new(tf));
                        }
                    }

                    // Null for the same reason as the faculty array: DefaultIfEmpty found no
                    // unavailable group for this teacher.
                    if (row.TT_TeacherUnavailables != null)
                    {
                        foreach (var tp in row.TT_TeacherUnavailables)
                        {
                            item.Unavailables.Add(new(tp));
                        }
                    }

                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Same projection and mapping as the file overload, but it selects by TT_Teacher ID, has
        /// no paging, and checks access for the IDs rather than a file. Because selection is a
        /// Contains filter, IDs with no row are simply missing from the result, repeated IDs don't
        /// repeat rows, and an empty list returns an empty result.
        /// </summary>
        public static async Task<IEnumerable<TT_Teacher>> GetTT_Teacher_List(IEnumerable<long> itemIds, bool notRecycled, int requestorId)
        {

            //check the security before making any calls
            await DataAccessSecurity.CheckTTTeacherAccess(itemIds, requestorId);

            List<TT_Teacher> result = new();

            using (TDSContext db = new(TDSContext.ConnectionType.Primary, false, false))
            {
                var teacherFacultiesQuery = db.TT_TeacherFaculties
                    .Where(p => notRecycled || !p.RecycledOn.HasValue)
                    .Where(p => itemIds.Contains(p.TT_TeacherID))
                    .GroupBy(p => p.TT_TeacherID)
                    .Select(p => new
                    {
                        TT_TeacherID = p.Key,
                        Arr = p.ToArray()
                    });

                var unavailablesQuery = db.TT_TeacherUnavailables
                   .Where(p => notRecycled || !p.RecycledOn.HasValue)
                   .Where(p => itemIds.Contains(p.TT_TeacherID))
                   .GroupBy(p => p.TT_TeacherID)
                   .Select(p => new
                   {
                       TT_TeacherID = p.Key,
                       Arr = p.ToArray()
                   });

                // Runs at once with ToArray, since no paging step follows.
                var query = db.TT_Teachers
                    .Where(p => itemIds.Contains(p.ID))
                    .OrderBy(p => p.Teacher.Order)
                    .Join(db.Teachers,
                        p => p.TeacherID,
                        q => q.TeacherID,
                        (p, q) => new
                        {
                            TT_Teacher = p,
                            Teacher = q,
                            q.Person
                        })
                    .GroupJoin(teacherFacultiesQuery,
                        p => p.TT_Teacher.ID,
                        q => q.TT_TeacherID,
                        (p, q) => new { p, q })
                    .SelectMany(p => p.q.DefaultIfEmpty(), (p, q) => new
                    {
                        p.p.TT_Teacher,
                        p.p.Teacher,
                        p.p.Person,
                        TeacherFaculites = q.Arr
                    })
                    .GroupJoin(unavailablesQuery,
                        p => p.TT_Teacher.ID,
                        q => q.TT_TeacherID,
                        (p, q) => new { p, q })
                    .SelectMany(p => p.q.DefaultIfEmpty(), (p, q) => new
                    {
                        p.p.TT_Teacher,
                        p.p.Teacher,
                        p.p.Person,
                        p.p.TeacherFaculites,
                        TeacherUnavailables = q.Arr
                    })
                    .Select(p => new
                    {
                        p.TT_Teacher,
                        TT_TeacherFaculties = p.TeacherFaculites,
                        TT_TeacherUnavailables = p.TeacherUnavailables,
                    })
                    .ToArray();

                foreach (var row in query)
                {
                    TT_Teacher item = new(row.TT_Teacher);

                    if (row.TT_TeacherFaculties != null)
                    {
                        foreach (var tf in row.TT_TeacherFaculties)
                        {
                            item.Faculties.Add(new(tf));
                        }
                    }

                    if (row.TT_TeacherUnavailables != null)
                    {
                        foreach (var tp in row.TT_TeacherUnavailables)
                        {
                            item.Unavailables.Add(new(tp));
                        }
                    }

                    result.Add(item);
                }
            }

            return result;
        }

        /// <summary>
        /// Loads the bare row by ID, without faculties or unavailables, and returns null when no
        /// row matches.
        /// </summary>
        public static async Task<TT_Teacher?> GetTT_Teacher(long itemId, int requestorId)
        {

            //check the security before making any calls
            await DataAccessSecurity.CheckTTTeacherAccess(itemId, requestorId);

            TT_Teacher? result = null;

            using (TDSContext db = new(TDSContext.ConnectionType.Primary, false, false))
            {
                var query = await db.TT_Teachers.Where(p => p.ID.Equals(itemId)).FirstOrDefaultAsync();

                if (query != null)
                {
                    result = new(query);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds an unsaved default teacher with placeholder names and audit fields set to the
        /// requestor and the current time. It runs no access check and makes no database call.
        /// AddTT_Teachers later overwrites FileID with the target file before saving.
        /// </summary>
        public static TT_Teacher? GetNewTT_Teacher(int fileId, string code, int requestorId)
        {
            return new()
            {
                FileID = 0,
                Code = code,
                Title = "",
                ProposedLoad = 0,
                FirstName = "New Teacher",
                LastName = "New Teacher",
                Gender = "N",
                Status = true,
                CreatedBy = requestorId,
                EditedBy = requestorId,
                CreatedOn = DatesAndTimes.Now,
                EditedOn = DatesAndTimes.Now
            };
        }

        /// <summary>
        /// Builds an unsaved faculty link whose LinkID is 0. UpdateTT_Teachers treats a LinkID of 0
        /// as a link to insert.
        /// </summary>
        public static TT_TeacherFaculty? GetNewTT_TeacherFaculty(string code, int requestorId)
        {
            return new()
            {
                LinkID = 0,
                FacultyID = 0,
                MinimumLoad = 0,
                MaximumLoad = 0
            };
        }
        #endregion Retreive

        #region Add/Update/Recycle/Restore/Delete

        /// <summary>
        /// Adds one default teacher with the given code. No consumption id or logger is passed, so
        /// an invalid code throws instead of being skipped.
        /// </summary>
        public static async Task<TT_Teacher?> AddTT_Teacher(string code, int fileId, int requestorId)
        {
            return await AddTT_Teacher(GetNewTT_Teacher(fileId, code, requestorId), fileId, requestorId);
        }

        public static async Task<TT_Teacher?> AddTT_Teacher(TT_Teacher item, int fileId, int requestorId)
        {
            // Wraps the item in a one-element array and returns the first saved result, or null
            // when the batch skipped it.
            return (await AddTT_Teachers(new TT_Teacher[] { item }, fileId, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// Order of work: access check, school lookup, removal of duplicate codes, then for each
        /// item a check, an order number, creation of a base teacher record through the other
        /// TeacherData class, and staged rows. After the loop come the log, a save, a renumbering
        /// save, and the results. An empty input returns an empty list without any check or query.
        /// </summary>
        public static async Task<IEnumerable<TT_Teacher>> AddTT_Teachers(IEnumerable<TT_Teacher> items, int fileId, int requestorId, int? consumptionId = null, Microsoft.Extensions.Logging.ILogger? errorLogger = null)
        {
            List<TT_Teacher> result = new();

            if (items.Any())
            {

                await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

                List<TT_Teacher> invalidItems = [];

                using (TDSContext db = new(TDSContext.ConnectionType.Primary, false, false))
                {
                    // The 600-second timeout covers every command this context sends, including
                    // the per-item existence and max-order queries in the loop.
                    db.Database.SetCommandTimeout(600);

                    // FirstAsync throws when the file has no TT_Files row, so a missing file stops
                    // the add before any item is processed.
                    var schoolId = await db.TT_Files.Where(a => a.ID == fileId).Select(a => a.SchoolID).FirstAsync();

                    var totalCount = items.Count();

                    // Items that share a Code collapse to the first one in input order, and null
                    // codes form one group too. Example: codes A, B, A leave A, B, so totalCount 3
                    // exceeds 2 and a warning is logged when a logger is given. The list is
                    // materialised so later passes over items see the same objects.
                    items = items.GroupBy(p => p.Code).Select(p => p.FirstOrDefault()).ToList();

                    if (totalCount > items.Count() && errorLogger != null)
                    {
                        errorLogger.LogWarning($"SIF Provider: ({CallContext.GetData("dbName")}) {consumptionId.Value}, Message: Teachers with duplicate code has been skipped");
                    }

                    foreach (var item in items)
                    {
                        string exceptionMessage = string.Empty;

                        // Any item with a positive ID is treated as already stored and is rejected
                        // here.
                        if (item.ID > 0)
                        {
                            exceptionMessage = $"An existing teacher cannot be added, it must be updated";
                        }

                        // Code uniqueness is checked through the linked Teacher.Code, against
                        // non-recycled teachers of this file only, so a recycled teacher's code
                        // can be reused. Rows staged earlier in this loop aren't saved yet and
                        // aren't seen here; the grouping above is what stops duplicates within one
                        // batch.
                        if (await db.TT_Teachers.Where(a => a.Teacher.Code == item.Code && a.TT_FileID == fileId && !a.RecycledOn.HasValue).AnyAsync())
                        {
                            exceptionMessage += $" The given code is currently in use by another teacher, please enter a unique code.";
                        }

                        // The messages build up so that one failure reports every broken rule.
                        // Each added part starts with a space, which Trim removes later. Example:
                        // an empty code and a null first name give "Teachers must have a code
                        // Teachers must have a first name". A null Code skips the length check
                        // because null > 15 is false.
                        if (item.Code == null || item.Code.Length == 0) exceptionMessage += $" Teachers must have a code";
                        if (item.Code?.Length > 15) exceptionMessage += $" Teacher codes may only be up to 15 characters long";
                        if (item.FirstName == null || item.FirstName.Length == 0) exceptionMessage += $" Teachers must have a first name";
                        if (item.FirstName?.Length > 80) exceptionMessage += $" Teacher first names may only be up to 80 characters long";
                        if (item.LastName == null || item.LastName.Length == 0) exceptionMessage += $" Teachers must have a last name";
                        if (item.LastName?.Length > 80) exceptionMessage += $" Teacher last names may only be up to 80 characters long";

                        // Items are skipped only when both consumptionId and errorLogger are set;
                        // otherwise the message is thrown and nothing is added.
                        if (!string.IsNullOrEmpty(exceptionMessage))
                        {
                            // When skipping, the item goes into invalidItems, which later keeps it
                            // out of the log, the returned list and the base teacher creation.
                            if (consumptionId != null && errorLogger != null)
                            {
                                invalidItems.Add(item);
                                errorLogger.LogWarning($"SIF Provider: ({CallContext.GetData("dbName")}) {consumptionId.Value}, Message: Teacher was skipped due to {exceptionMessage.Trim()}");

                                continue;
                            }
                            else
                            {
                                throw new Exception(exceptionMessage.Trim());
                            }
                        }

                        // Audit fields are stamped only when HasData is false; otherwise the
                        // values already on the item are kept.
                        if (!item.HasData)
                        {
                            item.CreatedOn = DatesAndTimes.Now;
                            item.CreatedBy = requestorId;
                            item.EditedOn = DatesAndTimes.Now;
                            item.EditedBy = requestorId;
                        }

                        item.FileID = fileId;

                        // tempItem is the same object as item, so the Order set below lands on
                        // item.
                        var tempItem = item;

                        int maxOrder;

                        // The new order is the file's highest Teacher.Order plus one, recycled
                        // teachers included, or 1 for an empty file. Example: stored orders 1, 2,
                        // 5 give 6. The renumbering after the save closes any gaps.
                        if (await db.TT_Teachers.Where(a => a.TT_FileID == fileId).AnyAsync())
                        {
                            maxOrder = await db.TT_Teachers.Where(a => a.TT_FileID == fileId).Select(a => a.Teacher.Order).MaxAsync() + 1;
                        }
                        else
                        {
                            maxOrder = 1;
                        }

                        tempItem.Order = maxOrder;

                        var data = item.Data;

                        // Each timetable teacher first gets a base teacher record for the file's
                        // school, and the new TT row points at it through TeacherID.
                        data.TeacherID = (await SelteRia.Business.TeacherData.AddTDSTeachers(new SelteRia.Model.TDS_Teacher[] { item }, schoolId, requestorId)).First().TeacherID;

                        // The row is only staged here; nothing is written until SaveChangesAsync
                        // below.
                        db.TT_Teachers.Add(data);

                        if (item.Faculties != null)
                        {
                            foreach (TT_TeacherFaculty subItem in item.Faculties)
                            {
                                // The link refers to the new teacher through the TT_Teacher
                                // navigation rather than an ID, because the teacher's key is not
                                // generated until the save.
                                db.TT_TeacherFaculties.Add(new()
                                {
                                    TT_FileID = item.FileID,
                                    TT_FacultyID = subItem.FacultyID,
                                    TT_Teacher = data,
                                    MinimumLoad = subItem.MinimumLoad,
                                    MaximumLoad = subItem.MaximumLoad,
                                    CreatedBy = requestorId,
                                    CreatedOn = DatesAndTimes.Now,
                                    EditedBy = requestorId,
                                    EditedOn = DatesAndTimes.Now
                                });
                            }
                        }

                        if (item.Unavailables != null)
                        {
                            foreach (TeacherUnavailable subItem in item.Unavailables)
                            {
                                // Unavailable periods are copied with only file and period,
                                // through the same navigation reference.
                                db.TT_TeacherUnavailables.Add(new()
                                {
                                    TT_FileID = item.FileID,
                                    TT_PeriodID = subItem.PeriodID,
                                    TT_Teacher = data
                                });
                            }
                        }
                    }

                    // The log call gets this context and only the items that weren't skipped, and
                    // it runs before the save.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.TTTeacher, null, null,
                        "TeacherID", null, "{FirstName} {LastName}", "Code", "Code",
                        items.Where(p => !invalidItems.Contains(p)).ToArray(), requestorId, schoolId, db);
                    await db.SaveChangesAsync();

                    // Renumbers every teacher of the file, recycled ones included, to 1..n in
                    // current order. Example: orders 1, 2, 5, 6 become 1, 2, 3, 4. This is a
                    // second save, made after the new rows exist.
                    var index = 1;
                    foreach (var o in await db.TT_Teachers.Where(a => a.TT_FileID == fileId).OrderBy(a => a.Teacher.Order).Select(a => a.Teacher).ToArrayAsync())
                    {
                        o.Order = index++;
                    }
                    await db.SaveChangesAsync();

                    // The results are built from the Data of the accepted items after both saves;
                    // RefreshIDs then runs on each returned object.
                    foreach (var item in items.Where(p => !invalidItems.Contains(p)))
                    {
                        result.Add(new(item.Data));
                    }

                    foreach (var item in result)
                    {
                        item.RefreshIDs();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Updates one teacher through the batch method. The schoolId is passed on to the base
        /// teacher update.
        /// </summary>
        public static async Task<TT_Teacher?> UpdateTT_Teacher(TT_Teacher item, int schoolId, int requestorId)
        {
            return (await UpdateTT_Teachers(new TT_Teacher[] { item }, schoolId, requestorId)).FirstOrDefault();
        }

        /// <summary>
        /// For each item: load the stored row, check code and names as the add does (without the ID
        /// rule), then sync faculty links and unavailable periods. In this context only the links
        /// change. Code and names reach storage through UpdateTDSTeachers, which runs after the
        /// link save and covers the accepted items only.
        /// </summary>
        public static async Task<IEnumerable<TT_Teacher>> UpdateTT_Teachers(IEnumerable<TT_Teacher> items, int schoolId, int requestorId, int? consumptionId = null, Microsoft.Extensions.Logging.ILogger? errorLogger = null)
        {
            List<TT_Teacher> result = new();

            if (items.Any())
            {

                //check the security before making any calls
                await DataAccessSecurity.CheckTTTeacherAccess(items.Select(p => p.ID).ToArray(), requestorId);

                List<TT_Teacher> invalidItems = [];

                using (TDSContext db = new(TDSContext.ConnectionType.Primary, false, false))
                {
                    db.Database.SetCommandTimeout(600);

                    foreach (var item in items)
                    {
                        // The stored row gives the file for the uniqueness check and is the
                        // navigation target for new links.
                        var dbData = await db.TT_Teachers.Where(a => a.ID.Equals(item.ID)).FirstOrDefaultAsync();

                        string exceptionMessage = string.Empty;

                        // Code uniqueness is checked within the stored row's file, ignoring this
                        // teacher itself and any recycled teachers.
                        if (await db.TT_Teachers.Where(a => a.Teacher.Code == item.Code && a.TT_FileID == dbData.TT_FileID && a.ID != item.ID && !a.RecycledOn.HasValue).AnyAsync())
                        {
                            exceptionMessage = $"The given code is currently in use by another teacher, please enter a unique code.";
                        }

                        if (item.Code == null || item.Code.Length == 0) exceptionMessage += $" Teachers must have a code";
                        if (item.Code?.Length > 15) exceptionMessage += $" Teacher codes may only be up to 15 characters long";
                        if (item.FirstName == null || item.FirstName.Length == 0) exceptionMessage += $" Teachers must have a first name";
                        if (item.FirstName?.Length > 80) exceptionMessage += $" Teacher first names may only be up to 80 characters long";
                        if (item.LastName == null || item.LastName.Length == 0) exceptionMessage += $" Teachers must have a last name";
                        if (item.LastName?.Length > 80) exceptionMessage += $" Teacher last names may only be up to 80 characters long";

                        if (!string.IsNullOrEmpty(exceptionMessage))
                        {
                            if (consumptionId != null && errorLogger != null)
                            {
                                invalidItems.Add(item);
                                // Skipped items are logged with their ID and stay out of the base
                                // teacher update below.
                                errorLogger.LogWarning($"SIF Provider: ({CallContext.GetData("dbName")}) {consumptionId.Value}, Message: eacher with id = {item.ID} was skipped due to {exceptionMessage.Trim()}");

                                continue;
                            }
                            else
                            {
                                throw new Exception(exceptionMessage.Trim());
                            }
                        }


                        // The inbound LinkIDs decide which stored links survive. New links carry
                        // LinkID 0, which matches no stored row, and staged rows aren't seen by
                        // the delete query below.
                        long[] facultyIds = item.Faculties.Select(a => a.LinkID).ToArray();

                        var existingFaculties = await db.TT_TeacherFaculties.Where(a => a.TT_TeacherID.Equals(item.ID)).ToArrayAsync();

                        // Stored links whose ID equals an inbound LinkID get their faculty and
                        // loads overwritten. An inbound link with a non-zero LinkID that matches
                        // no stored row is neither updated nor added.
                        var joinedFaculties = existingFaculties.Join(item.Faculties, a => a.ID, b => b.LinkID, (a, b) => new
                        {
                            Exitsing = a,
                            Inbound = b
                        });

                        foreach (var subItem in joinedFaculties)
                        {
                            subItem.Exitsing.TT_FacultyID = subItem.Inbound.FacultyID;
                            subItem.Exitsing.MinimumLoad = subItem.Inbound.MinimumLoad;
                            subItem.Exitsing.MaximumLoad = subItem.Inbound.MaximumLoad;
                        }

                        foreach (var subItem in item.Faculties.Where(a => a.LinkID == 0))
                        {
                            db.TT_TeacherFaculties.Add(new()
                            {
                                TT_FileID = item.FileID,
                                TT_FacultyID = subItem.FacultyID,
                                TT_Teacher = dbData,
                                MinimumLoad = subItem.MinimumLoad,
                                MaximumLoad = subItem.MaximumLoad,
                                CreatedBy = requestorId,
                                CreatedOn = DatesAndTimes.Now,
                                EditedBy = requestorId,
                                EditedOn = DatesAndTimes.Now
                            });
                        }

                        // Stored links whose ID is not among the inbound LinkIDs are removed.
                        // Example: stored links 10, 11, 12 and inbound LinkIDs 10 and 0 update 10,
                        // add one new link, and remove 11 and 12.
                        db.TT_TeacherFaculties.RemoveRange(await db.TT_TeacherFaculties.Where(a => a.TT_TeacherID.Equals(item.ID) && !facultyIds.Contains(a.ID)).ToArrayAsync());

                        // Unavailable periods are matched by PeriodID, not by link ID. Example:
                        // stored periods 3 and 4 with inbound period 4 (LinkID set) and period 7
                        // (LinkID 0) update 4's Reason, add 7 and remove 3.
                        long[] unavailableLinkIds = item.Unavailables.Select(a => a.PeriodID).ToArray();

                        var existingUnavailables = await db.TT_TeacherUnavailables.Where(a => a.TT_TeacherID.Equals(item.ID)).ToArrayAsync();

                        var joinedUnavailables = existingUnavailables.Join(item.Unavailables, a => a.TT_PeriodID, b => b.PeriodID, (a, b) => new
                        {
                            Exitsing = a,
                            Inbound = b
                        });

                        foreach (var subItem in joinedUnavailables)
                        {
                            subItem.Exitsing.Reason = subItem.Inbound.Reason;
                        }

                        foreach (var subItem in item.Unavailables.Where(a => a.LinkID == 0))
                        {
                            db.TT_TeacherUnavailables.Add(new()
                            {
                                TT_FileID = item.FileID,
                                TT_PeriodID = subItem.PeriodID,
                                TT_Teacher = dbData,
                                Reason = subItem.Reason
                            });
                        }

                        db.TT_TeacherUnavailables.RemoveRange(await db.TT_TeacherUnavailables.Where(a => a.TT_TeacherID.Equals(item.ID) && !unavailableLinkIds.Contains(a.TT_PeriodID)).ToArrayAsync());
                    }

                    // The link changes are saved before the base teachers are updated.
                    await db.SaveChangesAsync();

                    // The Cast relies on each TT_Teacher also being a TDS_Teacher.
                    await SelteRia.Business.TeacherData.UpdateTDSTeachers(items.Where(p => !invalidItems.Contains(p)).Cast<SelteRia.Model.TDS_Teacher>().ToArray(), schoolId, requestorId);

                    // The join runs over all input items, skipped ones included, and returns the
                    // stored rows as loaded in this context.
                    foreach (var item in items.Join(db.TT_Teachers, p => p.ID, q => q.ID, (p, q) => q))
                    {
                        result.Add(new(item));
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Loads each stored row and passes it, with the inbound item, to LoggedChange for the
        /// Order property. It stamps the edit fields, logs all change sets together, saves, and
        /// then re-reads the items with every link included (notRecycled=true).
        /// </summary>
        public static async Task<IEnumerable<TT_Teacher>> UpdateTT_TeacherOrders(int schoolId, IEnumerable<TT_Teacher> items, int requestorId)
        {
            if (items.Any())
            {

                //check the security before making any calls
                await DataAccessSecurity.CheckTTTeacherAccess(items.Select(p => p.ID).ToArray(), requestorId);

                TypedLogChangeSetCollection<TT_Teacher> logs = new();

                using (TDSContext db = new(TDSContext.ConnectionType.Primary, false, false))
                {
                    foreach (TT_Teacher item in items)
                    {
                        TypedLogChangeSet<TT_Teacher> changeSet = new(item.ID, item.FullName, item.Code, item, fileType: null, fileId: null, currentSchoolId: schoolId);

                        var dbData = await db.TT_Teachers.Where(a => a.ID.Equals(item.ID)).FirstOrDefaultAsync();

                        changeSet.LoggedChange(dbData, item, "Order");
                        dbData.EditedBy = requestorId;
                        dbData.EditedOn = DatesAndTimes.Now;

                        logs.Add(changeSet);
                    }

                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TTTeacher, null, null, logs, requestorId, db);

                    await db.SaveChangesAsync();
                }
            }

            // The re-read runs its own access check and still runs when items is empty, in which
            // case it gets an empty ID list.
            return await GetTT_Teacher_List(items.Select(a => a.ID).ToArray(), true, requestorId);
        }

        public static async Task RecycleTT_Teacher(long itemId, int requestorId)
        {
            await RecycleTT_Teachers(new long[] { itemId }, requestorId);
        }

        /// <summary>
        /// This is a soft delete: it stamps RecycledOn and RecycledBy on each matching row. IDs
        /// with no row are ignored, and teacher orders are left as they are.
        /// </summary>
        public static async Task RecycleTT_Teachers(IEnumerable<long> itemIds, int requestorId)
        {

            //check the security before making any calls
            await DataAccessSecurity.CheckTTTeacherAccess(itemIds, requestorId);

            List<TT_Teacher> items = [];

            using (TDSContext db = new(TDSContext.ConnectionType.Primary, false, false))
            {
                db.Database.SetCommandTimeout(600);

                var temp = await db.TT_Teachers.Where(p => itemIds.Contains(p.ID)).ToArrayAsync();

                foreach (var item in temp)
                {
                    items.Add(new(item));
                    item.RecycledOn = DatesAndTimes.Now;
                    item.RecycledBy = requestorId;
                }

                await db.SaveChangesAsync();
            }

            // The log runs after the context has been disposed, using the objects built before the
            // stamps were set.
            await Log.MultiLog(Log.Operation.Recycle, Log.DataType.TTTeacher, null, null,
                "TeacherID", "{FirstName} {LastName}", "Code", "Code",
                items.ToArray(), requestorId);
        }

        public static async Task RestoreTT_Teacher(long itemId, int requestorId)
        {
            await RestoreTT_Teachers(new long[] { itemId }, requestorId);
        }

        /// <summary>
        /// Clears both recycle fields on each matching row. Codes are not checked again here.
        /// </summary>
        public static async Task RestoreTT_Teachers(IEnumerable<long> itemIds, int requestorId)
        {

            //check the security before making any calls
            await DataAccessSecurity.CheckTTTeacherAccess(itemIds, requestorId);

            List<TT_Teacher> items = [];

            using (TDSContext db = new(TDSContext.ConnectionType.Primary, false, false))
            {
                db.Database.SetCommandTimeout(600);

                var temp = await db.TT_Teachers.Where(p => itemIds.Contains(p.ID)).ToArrayAsync();

                foreach (var item in temp)
                {
                    items.Add(new(item));
                    item.RecycledOn = null;
                    item.RecycledBy = null;
                }

                await db.SaveChangesAsync();
            }

            await Log.MultiLog(Log.Operation.Restore, Log.DataType.TTTeacher, null, null,
                "TeacherID", "{FirstName} {LastName}", "Code", "Code",
                items.ToArray(), requestorId);
        }

        public static async Task DeleteTT_Teacher(long itemId, int requestorId)
        {
            await DeleteTT_Teachers(new long[] { itemId }, requestorId);
        }

        /// <summary>
        /// Removes the rows outright, then renumbers the remaining teachers of each affected file
        /// to 1..n. Example: orders 1, 2, 3, 4 with order 2 deleted become 1, 2, 3.
        /// </summary>
        public static async Task DeleteTT_Teachers(IEnumerable<long> itemIds, int requestorId)
        {

            //check the security before making any calls
            await DataAccessSecurity.CheckTTTeacherAccess(itemIds, requestorId);

            List<TT_Teacher> items = [];

            using (TDSContext db = new(TDSContext.ConnectionType.Primary, false, false))
            {
                db.Database.SetCommandTimeout(600);

                // Holds the distinct files that lost a teacher, so the renumbering covers only
                // those files.
                List<int> files = [];

                var temp = await db.TT_Teachers.Where(p => itemIds.Contains(p.ID)).ToArrayAsync();

                foreach (var item in temp)
                {
                    if (!files.Contains(item.TT_FileID))
                    {
                        files.Add(item.TT_FileID);
                    }
                    items.Add(new(item));
                }

                db.TT_Teachers.RemoveRange(temp);

                // This save must come first, so the renumbering query no longer sees the deleted
                // rows.
                await db.SaveChangesAsync();

                var index = 1;
                foreach (var o in await db.TT_Teachers.Where(a => files.ToArray().Contains(a.TT_FileID)).OrderBy(a => a.Teacher.Order).Select(a => a.Teacher).ToArrayAsync())
                {
                    o.Order = index++;
                }
                await db.SaveChangesAsync();
            }

            // As with recycle, the log runs after the context is disposed, using objects built
            // from the rows before removal.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.TTTeacher, null, null,
                "TeacherID", "{FirstName} {LastName}", "Code", "Code",
                items.ToArray(), requestorId);
        }

        #endregion Add/Update/Recycle/Restore/Delete
    }
}
