/*
 * Provides data access for timetable faculty records that belong to a timetable file: counting,
 * listing, fetching one, building a blank one, and adding, updating and deleting in batches. Every
 * method that touches the database first calls DataAccessSecurity, then opens its own TDSContext.
 * The single-item add, update and delete forward to their batch versions by wrapping the item in a
 * one-element array. Batch add and update validate each item, stage the rows and the log entries
 * on one context, and save once at the end, so an exception part-way means nothing staged on that
 * context is saved. The model TT_Faculty wraps the database entity TT_Faculty_v2, exposes it
 * through Data, and is rebuilt from it for return values.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using SelteRia.Model.Timetabling;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using TT_Faculty = SelteRia.Model.Timetabling.TT_Faculty;
using TT_Faculty_v2 = SelteRia.DBData.Primary.Model.TT_Faculty;

namespace SelteRia.Business.Timetabling
{
    public class FacultyData
    {
        /// <summary>
        /// Counts every faculty row of the file, including rows with RecycledOn set, because the
        /// query filters only on TT_FileID.
        /// </summary>
        public static async Task<int> GetTT_FacultyCount(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

            int result = 0;

            using (var db = new TDSContext())
            {
                result = await db.TT_Faculties.Where(p => p.TT_FileID == fileId).CountAsync();
            }
            return result;
        }

        /// <summary>
        /// Loads the matching rows into an array first, then wraps each one in a model; a file with
        /// no faculties gives an empty array.
        /// </summary>
        public static async Task<IEnumerable<TT_Faculty>> GetTT_Faculties_List(int fileId, int requestorId)
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId,requestorId);

            List<TT_Faculty> result = new List<TT_Faculty>();

            using (var db = new TDSContext())
            {
                foreach(var item in await db.TT_Faculties.Where(p=>p.TT_FileID == fileId).ToArrayAsync() )
                {
                    result.Add(new TT_Faculty(item));
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Returns null when the access check passes but no row has this ID.
        /// </summary>
        public static async Task<TT_Faculty> GetTT_Faculty(int itemId, int requestorId)
        {
            await DataAccessSecurity.CheckTTFacultyAccess(itemId, requestorId);

            TT_Faculty result = null;

            using (var db = new TDSContext())
            {
                var query = await db.TT_Faculties.Where(p => p.ID.Equals(itemId)).FirstOrDefaultAsync();

                if (query != null)
                {
                    result = new TT_Faculty(query);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds an unsaved faculty whose ID keeps the entity's default of zero, so
        /// AddTT_Faculties accepts it as new.
        /// </summary>
        public static TT_Faculty GetNewTT_Faculty(string code, int requestorId)
        {
            return new TT_Faculty(new TT_Faculty_v2()
            {
                Faculty = new Faculty()
                {
                    Code = code
                }
            });
        }

        public static async Task<TT_Faculty?> AddTT_Faculty(TT_Faculty item, int fileId, int schoolId, int requestorId)
        {
            // Returns the one faculty added by the batch call.
            return (await AddTT_Faculties(new[] { item }, fileId, schoolId, requestorId)).FirstOrDefault();
        }

        public static async Task<IEnumerable<TT_Faculty>> AddTT_Faculties(IEnumerable<TT_Faculty> items, int fileId, int schoolId, int requestorId)
        {
            var result = new List<TT_Faculty>();

            // The file is loaded so that its SchoolID can stamp each new row; the schoolId
            // argument is passed only to logging.
            var file = await FileData.GetTT_File(fileId, requestorId);

            if (items.Any())
            {
                await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

                using (var db = new TDSContext())
                {
                    // Allows up to 600 seconds per command for large batches.
                    db.Database.SetCommandTimeout(600);

                    foreach (var item in items)
                    {
                        // A positive ID marks a row that is already stored.
                        if (item.ID > 0)
                        {
                            throw new InvalidInputException("An existing faculty cannot be added, it must be updated");
                        }

                        // Checks codes taken earlier in this same batch and non-recycled rows
                        // already in the file, so a code held only by a recycled faculty can be
                        // reused.
                        if (result.Any(r => r.Code == item.Code) || await db.TT_Faculties.Where(a => a.Faculty.Code == item.Code && a.TT_FileID == fileId && !a.RecycledOn.HasValue).AnyAsync())
                        {
                            throw new InvalidInputException("The given code is currently in use by another faculty, please enter a unique name.");
                        }

                        if (item.Code == null || item.Code.Length == 0)
                        {
                            throw new InvalidInputException("Faculties must have a code");
                        }

                        // A leading '&' earns one extra character: "&" followed by 50 characters
                        // (51 in total) passes, while 51 characters without the '&' fail.
                        if ((item.Code[0] != '&' && item.Code.Length > 50) || (item.Code[0] == '&' && item.Code.Length > 51))
                        {
                            throw new InvalidInputException("Faculty codes may only be up to 50 characters long");
                        }

                        if (item.Name == null || item.Name.Length == 0)
                        {
                            throw new InvalidInputException("Faculties must have a name");
                        }

                        if (item.Name.Length > 200)
                        {
                            throw new InvalidInputException("Faculty names may only be up to 200 characters long");
                        }

                        // The FileID comes from the argument, but the SchoolID comes from the
                        // loaded file.
                        item.FileID = fileId;
                        item.SchoolID = file.SchoolID;
                        item.CreatedBy = requestorId;
                        item.CreatedOn = DatesAndTimes.Now;
                        item.EditedBy = requestorId;
                        item.EditedOn = DatesAndTimes.Now;

                        // The entity behind the model is added to the context, and the result
                        // wraps that same instance so it can read the keys the database generates.
                        var data = item.Data;

                        db.TT_Faculties.Add(data);

                        result.Add(new TT_Faculty(data)); //Add to result with data returned in the Add call
                    }
                    // Logging receives the same context and runs before the save.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.TTFaculty, null, null, "FacultyID", null, "{FacultyID}", "FileID", "FileID", result.ToArray(),
                        requestorId, schoolId, db);

                    await db.SaveChangesAsync();

                    // The database has now assigned keys, so each result refreshes its IDs from
                    // the saved entity.
                    foreach(var item in result)
                    {
                        item.RefreshIDs();
                    }
                }
            }

            return result;
        }

        public static async Task<TT_Faculty?> UpdateTT_Faculty(TT_Faculty item, int requestorId)
        {
            return (await UpdateTT_Faculties(new[] { item }, requestorId)).FirstOrDefault();
        }

        public static async Task<IEnumerable<TT_Faculty>> UpdateTT_Faculties(IEnumerable<TT_Faculty> items, int requestorId)
        {
            var result = new List<TT_Faculty>();

            if (items.Any())
            {
                // Access is checked for all IDs at once, before any row is loaded.
                await DataAccessSecurity.CheckTTFacultyAccess(items.Select(p => p.ID).ToArray(), requestorId);

                using (var db = new TDSContext())
                {
                    db.Database.SetCommandTimeout(600);

                    var logs = new TypedLogChangeSetCollection<TT_Faculty>();

                    foreach (var item in items)
                    {
                        // The loaded entity is tracked by the context, so changes made to it are
                        // written by the single SaveChangesAsync below.
                        TT_Faculty_v2 dItem = await db.TT_Faculties.Where(p => p.ID.Equals(item.ID)).FirstOrDefaultAsync();

                        if (item.ID == 0)
                        {
                            throw new InvalidInputException("A new faculty cannot be updated, it must be inserted");
                        }

                        // Uniqueness is checked within the stored row's file and ignores the item
                        // itself; unlike the add path, recycled rows count here.
                        if (await db.TT_Faculties.Where(a => a.Faculty.Code == item.Code && a.TT_FileID == dItem.TT_FileID && a.ID != item.ID).AnyAsync())
                        {
                            throw new InvalidInputException("The given code is currently in use by another faculty, please enter a unique name.");
                        }

                        if (item.Code == null || item.Code.Length == 0)
                        {
                            throw new InvalidInputException("Faculties must have a code");
                        }

                        if ((item.Code[0] != '&' && item.Code.Length > 50) || (item.Code[0] == '&' && item.Code.Length > 51))
                        {
                            throw new InvalidInputException("Faculty codes may only be up to 50 characters long");
                        }

                        if (item.Name == null || item.Name.Length == 0)
                        {
                            throw new InvalidInputException("Faculties must have a name");
                        }

                        if (item.Name.Length > 200)
                        {
                            throw new InvalidInputException("Faculty names may only be up to 200 characters long");
                        }

                        // Each change set is keyed by the item's ID, and all of them are gathered
                        // in logs for one logging call.
                        var changeSet = new TypedLogChangeSet<TT_Faculty>(item.ID, item.ID.ToString(), item.ID.ToString(), item);

                        logs.Add(changeSet);

                        // Each call compares a property of the stored entity with the incoming
                        // item; Code and Name are compared on the nested Faculty entity, FacultyID
                        // on the faculty row.
                        changeSet.LoggedChange(dItem, item, "TT_FacultyID", "ParentID");
                        changeSet.LoggedChange(dItem, item, nameof(TT_Faculty_v2.FacultyID));
                        changeSet.LoggedChange(dItem.Faculty, item, nameof(Faculty.Code));
                        changeSet.LoggedChange(dItem.Faculty, item, nameof(Faculty.Name));

                        // The result is built from the tracked entity rather than from the
                        // incoming item.
                        result.Add(new TT_Faculty(dItem));
                    }
                    await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TTFaculty, null, null, logs, requestorId, db);

                    await db.SaveChangesAsync();

                    // Refreshes IDs on each result after the save has completed.
                    foreach (var item in result)
                    {
                        item.RefreshIds();
                    }
                }
            }

            return result;
        }

        public static async Task DeleteTT_Faculty(long itemId, int requestorId)
        {
            await DeleteTT_Faculties(new[] { itemId }, requestorId);
        }

        /// <summary>
        /// IDs with no matching row are not matched by the Contains query, so they are passed over.
        /// </summary>
        public static async Task DeleteTT_Faculties(IEnumerable<long> itemIds, int requestorId)
        {
            await DataAccessSecurity.CheckTTFacultyAccess(itemIds, requestorId);
            var items = new List<TT_Faculty>();

            using (var db = new TDSContext())
            {
                db.Database.SetCommandTimeout(600);

                // The Contains filter selects every requested row in one query.
                var temp = await db.TT_Faculties.Where(p => itemIds.Contains(p.ID)).ToArrayAsync();

                // Model snapshots are taken before removal so that the delete log can still read
                // their Name and Code.
                foreach (var item in temp)
                {
                    items.Add(new TT_Faculty(item));
                }

                db.TT_Faculties.RemoveRange(temp);

                await db.SaveChangesAsync();
            }

            // Logging runs after the save and without the context, so the rows are already deleted
            // when it runs.
            await Log.MultiLog(Log.Operation.Delete, Log.DataType.TTFaculty, null, null, "FacultyID", "{Name}", "Code", "Code", items.ToArray(), requestorId);
        }
    }
}
