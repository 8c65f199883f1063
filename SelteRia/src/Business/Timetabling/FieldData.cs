/*
 * Reads, creates, edits and deletes timetabling fields and the per-parent values stored against
 * them, scoped to one timetable file. Each database method runs a DataAccessSecurity check on the
 * file or the field IDs before it touches data, and then opens its own short-lived primary
 * TDSContext. The single-item Add, Update and Delete methods wrap their item in a one-element
 * collection and call the batch version. The batch Add and Update methods validate every item,
 * write audit log entries, save once and then call RefreshIds on the returned models, in that
 * order.
 */
using static SelteRia.Business.ImportExport;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Logging;
using ZenvaFen;
using ZenvaFen.Security.Errors;

namespace SelteRia.Business.Timetabling;

public class FieldData
{
    #region GenericMethods
    /// <summary>
    /// Get the total number of records (latest versions)
    /// </summary>
    public static async Task<int> GetTT_FieldCount(int fileId, int requestorId)
    {
        await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

        int result = 0;
        using TDSContext db = new(TDSContext.ConnectionType.Primary);
        // Recycled fields (RecycledOn set) are excluded, so the count matches what
        // GetTT_Field_List returns for the same file.
        result = await db.TT_Fields.Where(p => p.TT_FileID.Equals(fileId) && !p.RecycledOn.HasValue).CountAsync();
        return result;
    }

    /// <summary>
    /// Get all assigned form data
    /// </summary>
    /// <param name="requestorId"></param>
    /// <returns></returns>
    public static async Task<IEnumerable<Model.Timetabling.TT_FieldData>> GetTT_FieldData(int typeId, int fileId, int requestorId)
    {
        await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

        using TDSContext db = new(TDSContext.ConnectionType.Primary);

        // Joins each value row to its field so the filter can use the field's file and type. This
        // query has no RecycledOn filter, so values of recycled fields are still returned.
        var temp = await (from fdata in db.TT_FieldData
                          join f in db.TT_Fields on fdata.FieldID equals f.ID
                          where f.TT_FileID == fileId && f.Type == typeId
                          select fdata).ToArrayAsync();

        List<Model.Timetabling.TT_FieldData> result = [];
        foreach (TT_FieldDatum item in temp)
        {
            // Only FieldID, ParentID and Value are copied into a new entity, so any other columns
            // of the row are not carried into the returned model.
            result.Add(new Model.Timetabling.TT_FieldData(new DBData.Primary.Model.TT_FieldData { FieldID = item.FieldID, ParentID = item.ParentID, Value = item.Value }));
        }

        return result;
    }

    /// <summary>
    /// Get all 
    /// </summary>
    /// <param name="requestorId"></param>
    /// <returns></returns>
    public static async Task<IEnumerable<Model.Timetabling.TT_Field>> GetTT_Field_List(int fileId, int requestorId)
    {
        await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);

        List<Model.Timetabling.TT_Field> result = [];

        using TDSContext db = new(TDSContext.ConnectionType.Primary);
        var temp = await db.TT_Fields.Where(p => p.TT_FileID.Equals(fileId) && !p.RecycledOn.HasValue).ToArrayAsync();
        foreach (SelteRia.DBData.Primary.Model.TT_Field item in temp)
        {
            result.Add(new Model.Timetabling.TT_Field(item));
        }

        return result.ToArray();
    }

    /// <summary>
    /// Get a record of the type 
    /// </summary>
    /// <param name="itemId"></param>
    /// <returns></returns>
    public static async Task<Model.Timetabling.TT_Field?> GetTT_Field(long itemId, int requestorId)
    {
        await DataAccessSecurity.CheckTTFieldAccess(itemId, requestorId);

        Model.Timetabling.TT_Field? result = null;
        using TDSContext db = new(TDSContext.ConnectionType.Primary);
        // A field that exists but has been recycled gives null, the same as an ID that isn't
        // there.
        var item = await db.TT_Fields.Where(p => p.ID.Equals(itemId)).Where(p => !p.RecycledOn.HasValue).FirstOrDefaultAsync();
        if (item != null)
        {
            result = new Model.Timetabling.TT_Field(item);
        }

        return result;
    }
    /// <summary>
    /// Get the first record withouth identifiers populated
    /// </summary>
    /// <param name="fileId"></param>
    /// <param name="requestorId"></param>
    /// <returns></returns>
    public static Model.Timetabling.TT_Field GetNewTT_Field(int fileId, int requestorId)
    {
        // ID is left unset, so AddTT_Field's check that ID is not above zero accepts this item.
        // Type defaults to 1, and both audit stamps name the requestor.
        return new Model.Timetabling.TT_Field(new TT_Field()
        {
            TT_FileID = fileId,
            Type = 1,
            CreatedBy = requestorId,
            CreatedOn = DatesAndTimes.Now,
            EditedBy = requestorId,
            EditedOn = DatesAndTimes.Now
        });
    }
    /// <summary>
    /// Add record
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public static async Task<Model.Timetabling.TT_Field?> AddTT_Field(Model.Timetabling.TT_Field item, int fileId, int schoolId, int requestorId)
    {
        return (await AddTT_Fields([item], fileId, schoolId, requestorId)).FirstOrDefault();
    }
    /// <summary>
    /// Add multiple records
    /// </summary>
    /// <param name="items"></param>
    /// <returns></returns>
    public static async Task<IEnumerable<Model.Timetabling.TT_Field>> AddTT_Fields(IEnumerable<Model.Timetabling.TT_Field> items, int fileId, int schoolId, int requestorId)
    {
        List<Model.Timetabling.TT_Field> result = [];
        // Empty input returns an empty list without an access check or a database connection.
        if (items.Any())
        {
            await DataAccessSecurity.CheckTTFileAccess(fileId, requestorId);
            using TDSContext db = new(TDSContext.ConnectionType.Primary);
            // Allows up to 600 seconds per command, because a large batch runs one duplicate-name
            // query per item.
            db.Database.SetCommandTimeout(600);
            foreach (SelteRia.Model.Timetabling.TT_Field item in items)
            {
                //initialize
                if (item.ID > 0)
                {
                    throw new InvalidInputException("An existing field cannot be added, it must be updated");
                }
                else if (item.Name == null || item.Name.Length == 0)
                {
                    throw new InvalidInputException("Fields must have a name");
                }
                else if (item.Name.Length > 50)
                {
                    throw new InvalidInputException("Field names may only be up to 50 characters long");
                }
                else if (await db.TT_Fields.Where(a => a.Type == item.Type && a.Name == item.Name && a.TT_FileID == fileId).AnyAsync())
                {
                    // Throwing here, or at any earlier check, abandons the whole batch, since
                    // nothing is saved until after the loop.
                    throw new InvalidInputException("The field name already exists, please enter a unique name.");
                }
                else
                {
                    // Audit stamps are only filled in when HasData is false; otherwise the values
                    // already on the item are kept.
                    if (!item.HasData)
                    {
                        item.CreatedOn = DatesAndTimes.Now;
                        item.CreatedBy = requestorId;
                        item.EditedOn = DatesAndTimes.Now;
                        item.EditedBy = requestorId;
                    }

                    // The fileId argument overrides whatever file ID the item carried, so the item
                    // is always stored under the file whose access was checked.
                    item.FileID = fileId;

                    //save data
                    var data = item.Data;
                    db.TT_Fields.Add(data);
                    // The result wraps the same entity that was added to the context, so it
                    // reflects whatever the save writes back to that entity.
                    result.Add(new Model.Timetabling.TT_Field(data));
                }
            }

            // Logging is queued on the same context before SaveChangesAsync, and RefreshIds runs
            // only after the save.
            await Log.MultiLog(Log.Operation.Add, Log.DataType.TTField, null, null, "ID", null, "{Name}", "ID", "ID", result, requestorId, schoolId, db);

            await db.SaveChangesAsync();

            foreach (var item in result)
            {
                item.RefreshIds();
            }
        }
        return result;
    }

    /// <summary>
    /// Update record
    /// </summary>
    /// <param name="item"></param>
    /// <returns></returns>
    public static async Task<Model.Timetabling.TT_Field?> UpdateTT_Field(Model.Timetabling.TT_Field item, int fileId, int requestorId)
    {
        return (await UpdateTT_Fields([item], fileId, requestorId)).FirstOrDefault();
    }
    /// <summary>
    /// Update multiple records
    /// </summary>
    /// <param name="items"></param>
    /// <returns></returns>
    public static async Task<IEnumerable<Model.Timetabling.TT_Field>> UpdateTT_Fields(IEnumerable<SelteRia.Model.Timetabling.TT_Field> items, int fileId, int requestorId)
    {
        List<Model.Timetabling.TT_Field> result = [];
        if (items.Any())
        {
            // Access is checked for every ID in the batch before any row is loaded.
            await DataAccessSecurity.CheckTTFieldAccess(items.Select(p => p.ID).ToArray(), requestorId);
            using TDSContext db = new(TDSContext.ConnectionType.Primary);
            db.Database.SetCommandTimeout(600);
            TypedLogChangeSetCollection<Model.Timetabling.TT_Field> logs = [];
            foreach (SelteRia.Model.Timetabling.TT_Field item in items)
            {
                // The stored row is loaded before the ID check, and its changes are saved by the
                // single SaveChangesAsync after the loop.
                var dItem = await db.TT_Fields.Where(p => p.ID.Equals(item.ID)).FirstOrDefaultAsync();
                //initialize
                if (item.ID == 0)
                {
                    throw new InvalidInputException("A new field cannot be updated, it must be inserted");
                }
                else if (item.Name == null || item.Name.Length == 0)
                {
                    throw new InvalidInputException("Fields must have a name");
                }
                else if (item.Name.Length > 50)
                {
                    throw new InvalidInputException("Field names may only be up to 50 characters long");
                }
                else if (await db.TT_Fields.Where(a => a.Type == item.Type && a.Name == item.Name && a.TT_FileID == item.FileID && a.ID != item.ID).AnyAsync())
                {
                    throw new InvalidInputException("The given field name is already exists, please enter a unique name.");
                }
                else
                {
                    // The change set is keyed by the field ID, and that ID also serves as both of
                    // its display strings.
                    var changeSet = new TypedLogChangeSet<Model.Timetabling.TT_Field>(item.ID, item.ID.ToString(), item.ID.ToString(), item);
                    logs.Add(changeSet);

                    //save data
                    changeSet.LoggedChange(dItem, item, nameof(Model.Timetabling.TT_Field.Type));
                    changeSet.LoggedChange(dItem, item, nameof(Model.Timetabling.TT_Field.Name));

                    // The returned model wraps the stored entity dItem, not the incoming item.
                    result.Add(new Model.Timetabling.TT_Field(dItem!));
                }
            }

            await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.TTField, null, null, logs, requestorId, db);

            await db.SaveChangesAsync();

            foreach (var item in result)
            {
                item.RefreshIds();
            }
        }

        return result;
    }

    public static async Task<IEnumerable<Model.Timetabling.TT_FieldData>> UpdateTT_FieldData(Model.Timetabling.TT_FieldData[] items, int requestorId)
    {
        // This is an upsert keyed on ParentID plus FieldID, and access is checked through the
        // field IDs only.
        await DataAccessSecurity.CheckTTFieldAccess(items.Select(p => p.FieldID).ToArray(), requestorId);
        using TDSContext db = new(TDSContext.ConnectionType.Primary);
        db.Database.SetCommandTimeout(600);
        foreach (var item in items)
        {

            var ttFieldData = await db.TT_FieldData.Where(p => p.ParentID.Equals(item.ParentID) && p.FieldID.Equals(item.FieldID)).FirstOrDefaultAsync();
            if (ttFieldData != null)
            {
                // An existing row takes the new value even when it is null or empty, so a blank
                // value clears the row rather than removing it.
                ttFieldData.Value = item.Value;
            }
            else if (!string.IsNullOrEmpty(item.Value))
            {
                ttFieldData = new TT_FieldDatum();
                ttFieldData.FieldID = item.FieldID;
                ttFieldData.ParentID = item.ParentID;
                ttFieldData.Value = item.Value;

                db.TT_FieldData.Add(ttFieldData);
            }

            // Saving happens once per item, so items handled before a failure stay committed.
            await db.SaveChangesAsync();
        }

        // Returns the input array as given; no values are reloaded, and no audit log entries are
        // written for these changes.
        return items;
    }

    /// <summary>
    /// Delete record
    /// </summary>
    /// <param name="itemId"></param>
    /// <param name="requestorId"></param>
    /// <returns></returns>
    public static async Task DeleteTT_Field(long itemId, int requestorId)
    {
        await DeleteTT_Fields([itemId], requestorId);
    }
    /// <summary>
    /// Delete multiple records
    /// </summary>
    /// <param name="itemIds"></param>
    /// <param name="requestorId"></param>
    /// <returns></returns>
    public static async Task DeleteTT_Fields(IEnumerable<long> itemIds, int requestorId)
    {
        await DataAccessSecurity.CheckTTFieldAccess(itemIds, requestorId);

        List<Model.Timetabling.TT_Field> items = [];
        using TDSContext db = new(TDSContext.ConnectionType.Primary);
        db.Database.SetCommandTimeout(600);
        // Loads the rows by ID whether recycled or not. IDs with no row are silently skipped.
        var temp = await db.TT_Fields.Where(p => itemIds.Contains(p.ID)).ToArrayAsync();
        foreach (SelteRia.DBData.Primary.Model.TT_Field item in temp)
        {
            // Models are built from the rows before removal so the delete log can still record
            // each name.
            items.Add(new Model.Timetabling.TT_Field(item));
        }
        // Removes the rows outright instead of setting RecycledOn.
        db.TT_Fields.RemoveRange(temp);

        await db.SaveChangesAsync();

        // The log runs after the save and without the context, so it is written only once the
        // delete has succeeded.
        await Log.MultiLog(Log.Operation.Delete, Log.DataType.TTField, null, null, "ID", "{Name}", "ID", "ID", items, requestorId);
    }
    #endregion
}
