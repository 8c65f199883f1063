/*
 * Reads and writes constraint rows that belong to a file, each with its set of linked subject
 * rows, through a primary-connection database context. Every public operation first runs a
 * DataAccessSecurity check for the file or constraint IDs, and the single-item methods wrap the
 * batch versions. Add and update stage all changes on one context, pass that context to the
 * logging call, then save once. Recycle and restore stamp or clear the recycle fields, and delete
 * removes the subject links and then the constraints; all three save first and log afterwards,
 * without a context.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Primary;
using SelteRia.Logging;
using SelteRia.Model.WebPreferences;
using ZenvaFen;
using ZenvaFen.Security.Errors;
using WP_ConstraintSubject = SelteRia.DBData.Primary.Model.WP_ConstraintSubject;

namespace SelteRia.Business.WebPreferences
{
  /// <summary>
  /// A static-only class: each method opens and disposes its own context, so no state is shared
  /// between calls.
  /// </summary>
  public class ConstraintData
  {
    /// <summary>
    /// Counts every constraint of the file, recycled ones included, because no RecycledOn filter is
    /// applied.
    /// </summary>
    public async static Task<int> GetWP_ConstraintCount(int fileId, int requestorId)
    {
      await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);

      int result = 0;
      using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        result = await (db.WP_Constraints.Where(p => p.WP_FileID.Equals(fileId)).CountAsync());
      }

      return result;
    }

    public async static Task<IEnumerable<WP_Constraint>> GetWP_Constraint_List(int fileId, bool notRecycled, int requestorId)
    {
      await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);

      var result = new List<WP_Constraint>();
      using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        var temp = db.WP_Constraints
          .Where(a => a.WP_FileID.Equals(fileId));

        if (notRecycled)
        {
          temp = temp.Where(a => a.RecycledOn == null);
        }

        // The left join (DefaultIfEmpty) gives one row per constraint and subject pair, or a
        // single row with a null subject for a constraint with no links. Grouping then happens in
        // memory, keyed on the entity instance, which the tracking query returns once per key.
        var coreData = (from constraint in temp.OrderBy(a => a.Number)
                        join s in db.WP_ConstraintSubjects on constraint.ID equals s.WP_ConstraintID into subjects
                        from subject in subjects.DefaultIfEmpty()
                        select new { Constraint = constraint, Subject = subject })
          .AsEnumerable()
          .GroupBy(a => a.Constraint, a => a.Subject);

        foreach (var distinct in coreData)
        {
          // Dropping nulls turns the placeholder row of an unlinked constraint into an empty
          // subject list. For example, a constraint with links {4, 7} yields two rows and one
          // group of two, and a constraint with no links yields [null], which becomes [].
          result.Add(new WP_Constraint(distinct.Key,
            distinct.Where(a => a != null)));
        }
      }

      return result;
    }

    /// <summary>
    /// Returns null when no constraint has itemId. The ID filter allows at most one group, so the
    /// loop assigns at most once.
    /// </summary>
    public async static Task<WP_Constraint> GetWP_Constraint(int itemId, int requestorId)
    {
      await DataAccessSecurity.CheckWPConstraintAccess(itemId, requestorId);

      WP_Constraint result = null;
      using (var db = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        // Uses the same join and grouping as the list query, limited to one constraint.
        var temp = (from constraint in db.WP_Constraints.Where(a => a.ID == itemId)
                    join s in db.WP_ConstraintSubjects on constraint.ID equals s.WP_ConstraintID into subjects
                    from subject in subjects.DefaultIfEmpty()
                    select new { Constraint = constraint, Subject = subject })
          .AsEnumerable()
          .GroupBy(a => a.Constraint, a => a.Subject);

        foreach (var distinct in temp)
        {
          result = new WP_Constraint(distinct.Key,
            distinct.Where(a => a != null));
        }
      }

      return result;
    }

    /// <summary>
    /// Builds an unsaved constraint with Number and Type at 0, and both audit pairs set to the
    /// requestor and the current time.
    /// </summary>
    public static WP_Constraint GetNewWP_Constraint(int fileId, string code, int requestorId)
    {
      return new WP_Constraint()
      {
        FileID = fileId,
        Number = 0,
        Type = 0,
        CreatedBy = requestorId,
        EditedBy = requestorId,
        CreatedOn = DatesAndTimes.Now,
        EditedOn = DatesAndTimes.Now,
      };
    }

    public async static Task<WP_Constraint> AddWP_Constraint(int schoolId, string code, int fileId, int requestorId)
    {
      // The batch path later overwrites FileID with fileId, so the file the new row lands in comes
      // from fileId.
      return await AddWP_Constraint(GetNewWP_Constraint(schoolId, code, requestorId), fileId, schoolId, requestorId);
    }

    public async static Task<WP_Constraint> AddWP_Constraint(WP_Constraint item, int fileId, int schoolId, int requestorId)
    {
      // A one-element batch yields a one-element list or throws, so this returns the added item.
      return (await AddWP_Constraints(new WP_Constraint[] { item }, fileId, schoolId, requestorId)).FirstOrDefault();
    }

    public async static Task<IEnumerable<WP_Constraint>> AddWP_Constraints(IEnumerable<WP_Constraint> items, int fileId, int schoolId, int requestorId)
    {
      var result = new List<WP_Constraint>();
      // Empty input returns an empty list without an access check or a context.
      if (items.Any())
      {
        await DataAccessSecurity.CheckWPFileAccess(fileId, requestorId);

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
          // e.g. longer 'Add' transactions are possible while doing so avoids an error
          db.Database.SetCommandTimeout(600);

          foreach (var item in items)
          {
            // Throwing here aborts the whole batch before SaveChangesAsync, so items earlier in
            // the same batch are not stored either.
            if (item.ID > 0)
            {
              throw new InvalidInputException("An existing constraint cannot be added, it must be updated");
            }

            // Items with HasData set keep their own audit values, and the others are stamped with
            // the requestor and the current time.
            if (!item.HasData)
            {
              item.CreatedOn = DatesAndTimes.Now;
              item.CreatedBy = requestorId;
              item.EditedOn = DatesAndTimes.Now;
              item.EditedBy = requestorId;
            }

            item.FileID = fileId;

            var data = item.Data;
            db.WP_Constraints.Add(data);

            // Link rows point at the new entity through its navigation property, because the
            // constraint's key is not generated until the save. EF Core fills in WP_ConstraintID
            // when it saves.
            var codeItems = item.SubjectIDs?.Select(a => new WP_ConstraintSubject()
            {
              WP_Constraint = data,
              WP_SubjectID = a
            });
            // A null SubjectIDs is treated as no links.
            if (codeItems == null)
            {
              codeItems = new WP_ConstraintSubject[] { };
            }

            var constraintSubjects = codeItems;
            if (constraintSubjects.Any())
              db.WP_ConstraintSubjects.AddRange(constraintSubjects);

            result.Add(new WP_Constraint(data, constraintSubjects));
          }

          // The log entries are written while the rows still lack generated IDs, and the context
          // is passed in so the log goes with this unit of work.
          await Log.MultiLog(Log.Operation.Add, Log.DataType.WPConstraint, null, default, "ID", null, "{Number}",
            "ID", "ID", result.ToArray(), requestorId, schoolId, db);

          // One save commits all constraints and links of the batch together.
          await db.SaveChangesAsync();

          // update ids based on saved data
          foreach (var item in result)
          {
            item.RefreshIDs();
          }
        }
      }

      return result;
    }

    public async static Task<WP_Constraint> UpdateWP_Constraint(WP_Constraint item, int requestorId)
    {
      return (await UpdateWP_Constraints(new WP_Constraint[] { item }, requestorId)).FirstOrDefault();
    }

    public async static Task<IEnumerable<WP_Constraint>> UpdateWP_Constraints(IEnumerable<WP_Constraint> items, int requestorId)
    {
      var result = new List<WP_Constraint>();
      if (items.Any())
      {
        // Every ID in the batch is checked before any change is staged.
        await DataAccessSecurity.CheckWPConstraintAccess(items.Select(p => p.ID).ToArray(), requestorId);

        int fileId = items.Select(a => a.FileID).First();

        var logs = new TypedLogChangeSetCollection<WP_Constraint>();

        using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
        {
          // e.g. longer 'Update' transactions are possible while doing so avoids an error
          db.Database.SetCommandTimeout(600);

          foreach (var item in items)
          {
            // The change set is labelled with the item's ID, Type and Number as strings.
            var changeSet = new TypedLogChangeSet<WP_Constraint>(item.ID, item.Type.ToString(), item.Number.ToString(), item);

            var dbData = db.WP_Constraints.Where(a => a.ID.Equals(item.ID)).FirstOrDefault();

            // Only Type and Number are compared for the log. Apart from the edit stamp below, this
            // method assigns no other field of dbData.
            changeSet.LoggedChange(dbData, item, "Type");
            changeSet.LoggedChange(dbData, item, "Number");

            dbData.EditedBy = requestorId;
            dbData.EditedOn = DatesAndTimes.Now;

            logs.Add(changeSet);

            // Add new
            var existingSubjects = db.WP_ConstraintSubjects.Where(a => a.WP_ConstraintID == dbData.ID).ToArray();

            // Only subject IDs not yet linked are inserted. For example, stored {1, 2} and
            // requested {2, 3} insert 3, delete 1 and leave 2 untouched.
            var restrictedSubjects = item.SubjectIDs?
              .Where(a => !existingSubjects.Select(b => b.WP_SubjectID).Contains(a))
              .Select(a => new WP_ConstraintSubject()
              {
                WP_ConstraintID = dbData.ID,
                WP_SubjectID = a
              }) ?? new WP_ConstraintSubject[] { };

            if (restrictedSubjects.Any())
              db.WP_ConstraintSubjects.AddRange(restrictedSubjects);


            // Remove what wasn't included
            db.WP_ConstraintSubjects.RemoveRange(existingSubjects.Where(a => item.SubjectIDs?.Contains(a.WP_SubjectID) != true));

            // The returned subjects are built from the requested IDs, not reread from the
            // database.
            result.Add(new WP_Constraint(dbData, item.SubjectIDs?.Select(a => new WP_ConstraintSubject()
            {
              WP_ConstraintID = dbData.ID,
              WP_SubjectID = a
            }) ?? new WP_ConstraintSubject[] { }));
          }

          // All change sets are logged through the same context before the single save.
          await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.WPConstraint, null, default,
            logs, requestorId, db);

          await db.SaveChangesAsync();

          // update ids based on saved data
          foreach (var item in result)
          {
            item.RefreshIDs();
          }
        }
      }

      return result;
    }

    public async static Task RecycleWP_Constraint(long itemId, int requestorId)
    {
      await RecycleWP_Constraints(new long[] { itemId }, requestorId);
    }

    public async static Task RecycleWP_Constraints(IEnumerable<long> itemIds, int requestorId)
    {
      await DataAccessSecurity.CheckWPConstraintAccess(itemIds, requestorId);

      var count = itemIds.Count();

      var items = new List<WP_Constraint>();

      using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        // e.g. longer 'Recycle' transactions are possible while doing so avoids an error
        db.Database.SetCommandTimeout(600);

        // Get objects to log
        foreach (var item in db.WP_Constraints.Where(p => itemIds.Contains(p.ID)))
        {
          // Each matched row is recorded for the log and stamped with the recycle time and user.
          // IDs with no row are skipped without error, and rows already recycled are stamped
          // again.
          items.Add(new WP_Constraint(item, null));

          // Recycle all the target objects
          item.RecycledOn = DatesAndTimes.Now;
          item.RecycledBy = requestorId;
        }

        // The save comes before logging, so the log call below runs after the context is disposed
        // and is given none.
        await db.SaveChangesAsync();
      }

      await Log.MultiLog(Log.Operation.Recycle, Log.DataType.WPConstraint, null, default, "ID", "{Number}",
        "ID", "ID", items.ToArray(), requestorId);
    }

    public async static Task RestoreWP_Constraint(long itemId, int requestorId)
    {
      await RestoreWP_Constraints(new long[] { itemId }, requestorId);
    }

    public async static Task RestoreWP_Constraints(IEnumerable<long> itemIds, int requestorId)
    {
      await DataAccessSecurity.CheckWPConstraintAccess(itemIds, requestorId);

      var count = itemIds.Count();

      var items = new List<WP_Constraint>();

      using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        // e.g. longer 'Restore' transactions are possible while doing so avoids an error
        db.Database.SetCommandTimeout(600);

        // Get objects to log
        foreach (var item in db.WP_Constraints.Where(p => itemIds.Contains(p.ID)))
        {
          // Restoring clears both recycle fields, whichever user recycled the row.
          items.Add(new WP_Constraint(item, null));

          // Restore all the target objects
          item.RecycledOn = null;
          item.RecycledBy = null;
        }

        await db.SaveChangesAsync();
      }

      await Log.MultiLog(Log.Operation.Restore, Log.DataType.WPConstraint, null, default, "ID", "{Number}",
        "ID", "ID", items.ToArray(), requestorId);
    }

    public async static Task DeleteWP_Constraint(long itemId, int requestorId)
    {
      await DeleteWP_Constraints(new long[] { itemId }, requestorId);
    }

    public async static Task DeleteWP_Constraints(IEnumerable<long> itemIds, int requestorId)
    {
      await DataAccessSecurity.CheckWPConstraintAccess(itemIds, requestorId);

      int count = itemIds.Count();

      var items = new List<WP_Constraint>();

      using (TDSContext db = new TDSContext(TDSContext.ConnectionType.Primary))
      {
        // e.g. longer 'Delete' transactions are possible while doing so avoids an error
        db.Database.SetCommandTimeout(600);

        List<int> files = new List<int>();

        // Get objects to log
        var temp = db.WP_Constraints.Where(p => itemIds.Contains(p.ID));
        foreach (var item in temp)
        {
          if (!files.Contains(item.WP_FileID))
          {
            files.Add(item.WP_FileID);
          }

          items.Add(new WP_Constraint(item, null));
        }

        // Remove child records first
        db.WP_ConstraintSubjects.RemoveRange(db.WP_ConstraintSubjects.Where(a => itemIds.Contains(a.WP_ConstraintID)));

        // temp is a query, so RemoveRange runs it again; rows already tracked from the loop come
        // back as the same instances. The links were queued first, and both removals commit in one
        // save.
        db.WP_Constraints.RemoveRange(temp);

        await db.SaveChangesAsync();
      }

      // The log uses the constraints gathered before removal, since the rows no longer exist after
      // the save.
      await Log.MultiLog(Log.Operation.Delete, Log.DataType.WPConstraint, null, default, "ID", "{Number}",
        "ID", "ID", items.ToArray(), requestorId);
    }
  }
}
