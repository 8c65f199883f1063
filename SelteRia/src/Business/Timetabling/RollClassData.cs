using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using SelteRia;
using SelteRia.Logging;
using SelteRia.Model.Timetabling;
using SelteRia.DBData;
using SelteRia.DBData.Primary;

using ZenvaFen.Security.Errors;

namespace SelteRia.Business.Timetabling;

public class RollClassData
{
    /// <summary>
    /// This method is used retrieve a count of TT_RollClass.
    /// </summary>
    /// <param name="fileId">The file id related to these roll classes</param>
    /// <param name="requestorId"></param>
    /// <returns></returns>
    public async static Task<int> GetTT_RollClassCount(int fileId, int requestorId)
    {
        // File access is checked before any query is run.
        await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);
        int result = 0;
        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            result = await db.TT_RollClasses
                          .Where(p => p.TT_FileID == fileId)
                          .CountAsync();
        }
        return result;
    }

    /// <summary>
    /// This method is used retrieve of TT_RollClass.
    /// </summary>
    /// <param name="fileId">The file id of the roll classes to get</param>
    /// <param name="requestorId">The person doing the request</param>
    /// <returns></returns>
    public async static Task<IEnumerable<TT_RollClass>> GetTT_RollClass_List(int fileId, int requestorId)
    {
        await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);
        List<TT_RollClass> result = new List<TT_RollClass>();
        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            // All rows for the file are loaded at once, then wrapped in business objects.
            SelteRia.DBData.Primary.Model.TT_RollClass[] query = await db.TT_RollClasses
                          .Where(p => p.TT_FileID == fileId)
                          .ToArrayAsync();
            foreach (SelteRia.DBData.Primary.Model.TT_RollClass item in query)
            {
                result.Add(new TT_RollClass(item));
            }
        }
        return result;
    }

    /// <summary>
    /// This method is used retrieve a TT_RollClass.
    /// </summary>
    /// <param name="itemId">The ID of the record to be retrieved.</param>
    /// <param name="requestorId"></param>
    /// <returns></returns>
    public async static Task<TT_RollClass> GetTT_RollClass(int itemId, int requestorId)
    {
        // Access is checked on the single roll class rather than on its file.
        await DataAccessSecurity.CheckTTRollClassAccess(itemId, requestorId);
        TT_RollClass result = null;
        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            SelteRia.DBData.Primary.Model.TT_RollClass query = await db.TT_RollClasses
                          .Where(p => p.ID.Equals(itemId))
                          .FirstOrDefaultAsync();
            // Returns null when no row has this ID.
            if (query != null)
            {
                result = new TT_RollClass(query);
            }
        }
        return result;
    }

    /// <summary>
    /// This method is used to create a new TT_RollClass.
    /// </summary>
    /// <param name="code">The code of the Roll Class.</param>
    /// <param name="requestorId"></param>
    /// <returns></returns>
    public static TT_RollClass GetNewTT_RollClass(string code, int requestorId)
    {
        // Nothing is saved here. The record keeps the default ID of 0, which is what
        // AddTT_RollClasses requires.
        return new TT_RollClass(new SelteRia.DBData.Primary.Model.TT_RollClass { Code = code });
    }

    /// <summary>
    /// This method is used to add a TT_RollClass.
    /// </summary>
    /// <param name="item">TT_RollClass object to be added.</param>
    /// <param name="fileId">The timetabling file id related to this record</param>
    /// <param name="schoolId">the ID of the target school this task should operate on</param>
    /// <param name="requestorId">The person doing this action</param>
    /// <returns></returns>
    public static async Task<TT_RollClass> AddTT_RollClass(TT_RollClass item, int fileId, int schoolId, int requestorId)
    {
        // The batch method returns one result per added item, so the first one is the item just
        // added.
        return (await AddTT_RollClasses(new TT_RollClass[] { item }, fileId, schoolId, requestorId)).FirstOrDefault();
    }

    /// <summary>
    /// This method is used to add aTT_RollClass.
    /// </summary>
    /// <param name="items">TT_RollClass object to be added.</param>
    /// <param name="fileId">The timetabling file id related to this record</param>
    /// <param name="schoolId">the ID of the target school this task should operate on</param>
    /// <param name="requestorId">The person doing this action</param>
    /// <returns></returns>
    public static async Task<IEnumerable<TT_RollClass>> AddTT_RollClasses(IEnumerable<TT_RollClass> items, int fileId, int schoolId, int requestorId)
    {
        List<TT_RollClass> result = new List<TT_RollClass>();
        // Empty input returns an empty list without an access check or opening a database
        // connection.
        if (items.Any())
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                // The timeout is in seconds, so 600 allows ten minutes per command.
                db.Database.SetCommandTimeout(600); // This can be a bit slower than Attribute edits due to timetable weightings calcs

                // Do the adding
                foreach (TT_RollClass rc in items)
                {
                    // A positive ID means the record already exists. New records arrive with ID 0,
                    // as from GetNewTT_RollClass.
                    if (rc.ID > 0)
                    {
                        throw new InvalidInputException("An existing year level cannot be added, it must be updated");
                    }
                    else
                    {
                        // Codes must be unique only within one file. The same code may exist in
                        // other files.
                        if (result.Any(r => r.Code == rc.Code) || await db.TT_RollClasses.Where(a => a.Code == rc.Code && a.TT_FileID == fileId).AnyAsync())
                        {
                            throw new InvalidInputException("The given code is currently in use by another roll class, please enter a unique name.");
                        }
                        else
                        {
                            // The limits are 1 to 15 characters for a code and 1 to 50 for a name.
                            // A null or empty value fails the same way as one that is too long.
                            if (String.IsNullOrEmpty(rc.Code))
                            {
                                throw new InvalidInputException("Roll classes must have a code");
                            }
                            if (rc.Code.Length > 15)
                            {
                                throw new InvalidInputException("Roll class codes may only be up to 15 characters long");
                            }
                            if (String.IsNullOrEmpty(rc.Name))
                            {
                                throw new InvalidInputException("Roll classes must have a name");
                            }
                            if (rc.Name.Length > 50)
                            {
                                throw new InvalidInputException("Roll class names may only be up to 50 characters long");
                            }

                            // Created and edited stamps start with the same user. The file comes
                            // from the fileId argument, whatever the incoming item carried.
                            rc.FileID = fileId;
                            rc.CreatedBy = requestorId;
                            rc.CreatedOn = ZenvaFen.DatesAndTimes.Now;
                            rc.EditedBy = requestorId;
                            rc.EditedOn = ZenvaFen.DatesAndTimes.Now;
                            SelteRia.DBData.Primary.Model.TT_RollClass tpRC = rc.Data;
                            db.TT_RollClasses.Add(tpRC);
                            result.Add(new TT_RollClass(tpRC));
                        }
                    }
                }
                // The log entries go through the same context as the inserts, so they are saved by
                // the single SaveChangesAsync below. Either the roll classes and their log rows
                // are stored together or none are.
                await Log.MultiLog(Log.Operation.Add, Log.DataType.TTRollClass, null, null, "ID", null, "{Name}", "ID", "ID", result.ToArray(), requestorId, schoolId, db);
                await db.SaveChangesAsync();
                foreach (TT_RollClass rc in result)
                {
                    // Database-generated IDs exist only after SaveChangesAsync, so the returned
                    // wrappers are refreshed here and not when they were built.
                    rc.RefreshIds();
                }
            }
        }
        return result;
    }

    /// <summary>
    /// This method is used to update a TT_RollClass.
    /// </summary>
    /// <param name="item">TT_RollClass object to be updated.</param>
    /// <param name="requestorId">The person doing this action</param>
    /// <returns></returns>
    public static async Task<TT_RollClass> UpdateTT_RollClass(TT_RollClass item, int requestorId)
    {
        // The batch method returns one result per updated item, so the first one is the item just
        // updated.
        return (await UpdateTT_RollClasses(new TT_RollClass[] { item }, requestorId)).FirstOrDefault();   
    }

    /// <summary>
    /// This method is used to update a TT_RollClass.
    /// </summary>
    /// <param name="items">TT_RollClass object to be updated.</param>
    /// <param name="requestorId">The person doing this action</param>
    /// <returns></returns>
    public static async Task<IEnumerable<TT_RollClass>> UpdateTT_RollClasses(IEnumerable<TT_RollClass> items, int requestorId)
    {
        List<TT_RollClass> result = new List<TT_RollClass>();
        // Empty input returns an empty list without an access check or opening a database
        // connection.
        if (items.Any())
        {
            // Access is checked for every ID up front, before any record is read or changed.
            await DataAccessSecurity.CheckTTRollClassAccess(items.Select(p => p.ID).ToArray(), requestorId);
            using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
            {
                db.Database.SetCommandTimeout(600); // This can be a bit slower than Attribute edits due to timetable weightings calcs
                TypedLogChangeSetCollection<TT_RollClass> logs = new TypedLogChangeSetCollection<TT_RollClass>();
                foreach (TT_RollClass item in items)
                {
                    SelteRia.DBData.Primary.Model.TT_RollClass dItem = await db.TT_RollClasses
                          .Where(p => p.ID.Equals(item.ID))
                          .FirstOrDefaultAsync();
                    if (item.ID == 0)
                    {
                        throw new InvalidInputException("A new year level cannot be updated, it must be inserted");
                    }
                    else
                    {
                        // The row's own ID is excluded, so keeping an unchanged code passes. The
                        // file is taken from the stored row rather than the incoming item.
                        if (await db.TT_RollClasses.Where(a => a.Code == item.Code && a.TT_FileID == dItem.TT_FileID && a.ID != item.ID).AnyAsync())
                        {
                            throw new InvalidInputException("The given code is currently in use by another year level, please enter a unique name.");
                        }
                        else
                        {
                            if (String.IsNullOrEmpty(item.Code))
                            {
                                throw new InvalidInputException("Roll classes must have a code");
                            }
                            if (item.Code.Length > 15)
                            {
                                throw new InvalidInputException("Roll class codes may only be up to 15 characters long");
                            }
                            if (String.IsNullOrEmpty(item.Name))
                            {
                                throw new InvalidInputException("Roll classes must have a name");
                            }
                            if (item.Name.Length > 50)
                            {
                                throw new InvalidInputException("Roll class names may only be up to 50 characters long");
                            }

                            // Log changes
                            TypedLogChangeSet<TT_RollClass> changeSet = new TypedLogChangeSet<TT_RollClass>(item.ID, item.ID.ToString(), item.ID.ToString(), item);
                                
                            logs.Add(changeSet);
                            // Each LoggedChange compares the stored value with the incoming one
                            // for that field, building the per-field edit history.
                            changeSet.LoggedChange(dItem, item, nameof(TT_RollClass.Code));
                            changeSet.LoggedChange(dItem, item, nameof(TT_RollClass.Name));
                            // The stored column is named TT_YearLevelID while the model property
                            // is YearLevelID, so both names are given for the comparison.
                            changeSet.LoggedChange(dItem, item, "TT_YearLevelID", nameof(TT_RollClass.YearLevelID));

                            result.Add(new TT_RollClass(dItem));
                        }
                    }
                }
                // As with adding, the edit log is queued on this context before SaveChangesAsync,
                // so the changes and their log commit together.
                await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TTRollClass, null, null, logs, requestorId, db);
                await db.SaveChangesAsync();
                foreach (TT_RollClass item in result)
                {
                    item.RefreshIds();
                }
            }
        }
        return result;
    }

    /// <summary>
    /// This method is used to delete a TT_RollClass.
    /// </summary>
    /// <param name="itemId">Value to be deleted</param>
    /// <param name="requestorId">The person doing this action</param>
    public static async Task DeleteTT_RollClass(long itemId, int requestorId)
    {
        // Delegates to the batch delete, so single and bulk deletes share one access check and one
        // log path.
        await DeleteTT_RollClasses(new long[] { itemId }, requestorId);
    }

    /// <summary>
    /// This method is used to delete a TT_RollClass.
    /// </summary>
    /// <param name="itemIds">IDs of items to be deleted</param>
    /// <param name="requestorId">The person doing this action</param>
    public static async Task DeleteTT_RollClasses(IEnumerable<long> itemIds, int requestorId)
    {
        // Access for every requested ID is checked before the context is opened.
        await DataAccessSecurity.CheckTTRollClassAccess(itemIds, requestorId);
        List<TT_RollClass> items = new List<TT_RollClass>();
        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
            db.Database.SetCommandTimeout(600); // This can be a bit slower than Attribute edits due to timetable weightings calcs
            // Contains is sent to the database as an IN list, so all requested rows are fetched in
            // one query.
            SelteRia.DBData.Primary.Model.TT_RollClass[] temp = await db.TT_RollClasses
                     .Where(p => itemIds.Contains(p.ID)).ToArrayAsync();
            foreach (SelteRia.DBData.Primary.Model.TT_RollClass item in temp)
            {
                // Wrappers are built before the rows are removed, so the log after the save still
                // has each Name and ID.
                items.Add(new TT_RollClass(item));
            }
            db.TT_RollClasses.RemoveRange(temp);
            await db.SaveChangesAsync();
        }
        // This log runs after the delete is saved and without the context, so it is written
        // separately. It records only the rows found, so IDs that matched nothing leave no log
        // entry.
        await Log.MultiLog(Log.Operation.Delete, Log.DataType.TTRollClass, null, null, "ID", "{Name}", "ID", "ID", items.ToArray(), requestorId);
    }
}
