/*
 * Reads and writes maintenance messages in the authentication database. Every method opens its own
 * context through AuthContext.GetContext and disposes it before returning. Reads skip soft-deleted
 * rows (RecycledOn set), except Get. Each write method first awaits
 * DataAccessSecurity.CheckSupportAccess, then changes the entities, logs through Log and saves.
 * Single-item overloads wrap their argument in a one-element collection and delegate to the batch
 * versions.
 */
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.DBData.Authentication;
using SelteRia.DBData.Authentication.Model;
using SelteRia.DBData.Primary;
using SelteRia.Logging;
using ZenvaFen;

namespace SelteRia.Business
{

    public class MaintenanceMessageData
    {
        public MaintenanceMessageData()
        {
        }

        /// <summary>
        /// Only messages with RecycledOn null are counted, so recycled messages waiting to be
        /// restored or deleted are excluded.
        /// </summary>
        public static async Task<int> Count()
        {
            using (var ctx = await AuthContext.GetContext())
            {
                return await ctx.MaintenanceMessages.Where(a => a.RecycledOn == null).CountAsync();
            }
        }

        /// <summary>
        /// Matches on ID alone, so a recycled message is still returned; the result is null when no
        /// row has that ID.
        /// </summary>
        public static async Task<MaintenanceMessage> Get(int itemId, int requestorId)
        {
            using (var ctx = await AuthContext.GetContext())
            {
                return await ctx.MaintenanceMessages.FirstOrDefaultAsync(a => a.ID == itemId);
            }
        }


        /// <summary>
        /// The window includes its start but excludes its end: with StartDate 10:00 and EndDate
        /// 11:00 (compared against DateTime.UtcNow), 10:59 gives true and 11:00 gives false.
        /// DisableAccess must also be set, so informational messages never block access.
        /// </summary>
        public static async Task<bool> CheckActiveMaintenance()
        {
            using (var ctx = await AuthContext.GetContext())
            {
                return await ctx.MaintenanceMessages.AnyAsync(a => a.RecycledOn == null && DateTime.UtcNow >= a.StartDate && DateTime.UtcNow < a.EndDate && a.DisableAccess);
            }
        }

        /// <summary>
        /// Uses the same time window as CheckActiveMaintenance but ignores DisableAccess. The array
        /// is materialized before the context is disposed.
        /// </summary>
        public static async Task<IEnumerable<MaintenanceMessage>> ActiveList()
        {
            using (var ctx = await AuthContext.GetContext())
            {
                return await ctx.MaintenanceMessages.Where(a => a.RecycledOn == null && DateTime.UtcNow >= a.StartDate && DateTime.UtcNow < a.EndDate).ToArrayAsync();

            }
        }

        public static async Task<IEnumerable<MaintenanceMessage>> List()
        {
            using (var ctx = await AuthContext.GetContext())
            {
                return await ctx.MaintenanceMessages.Where(a => a.RecycledOn == null).ToArrayAsync();
            }
        }

        /// <summary>
        /// Builds an unsaved template that lasts one hour from now. Its ID stays at the default, so
        /// it must be saved through Add, because Update rejects ID 0. Add overwrites the audit
        /// fields with the requestor and the current UTC time.
        /// </summary>
        public static MaintenanceMessage New(int requestorId)
        {
            return new MaintenanceMessage
            {
                StartDate = DatesAndTimes.Now,
                EndDate = DatesAndTimes.Now.AddHours(1),
                Message = "New Maintenance Message",
                DisableAccess = false,
                CreatedOn = DatesAndTimes.Now,
                CreatedBy = 1,
                EditedOn = DatesAndTimes.Now,
                EditedBy = 1
            };
        }


        /// <summary>
        /// Adds messages
        /// </summary>
        public static async Task<IEnumerable<MaintenanceMessage>> Add(IEnumerable<MaintenanceMessage> messages, int requestorId)
        {
            // The access check runs before the empty-input test, so even an empty call is checked.
            await DataAccessSecurity.CheckSupportAccess(requestorId);
            // With no messages, no context is opened and the input is returned unchanged.
            if (messages.Any())
            {
                using (var ctx = await AuthContext.GetContext())
                {
                    foreach (var message in messages)
                    {
                        message.CreatedBy = requestorId; // Force current user in case false data has been sent
                        // The timestamps here use DateTime.UtcNow, whereas New, Update and Recycle
                        // use DatesAndTimes.Now.
                        message.CreatedOn = DateTime.UtcNow;
                        message.EditedBy = requestorId; // Force current user in case false data has been sent
                        message.EditedOn = DateTime.UtcNow;

                        ctx.MaintenanceMessages.Add(message);
                    }

                    // The log entry is written before SaveChangesAsync.
                    await Log.MultiLog(Log.Operation.Add, Log.DataType.MaintenanceMessage, "ID", "ID", "ID", "ID", messages.ToArray(), requestorId);

                    await ctx.SaveChangesAsync();
                }
            }

            // Returns the same instances that were added to the context, so after the save they
            // carry any values the database generated.
            return messages;
        }

        public static async Task<MaintenanceMessage> Update(MaintenanceMessage message, int requestorId)
        {
            // The returned object is the instance that was passed in, not the stored entity.
            return (await Update([message], requestorId)).First();
        }


        /// <summary>
        /// Updates MaintenanceMessages
        /// </summary>
        public static async Task<IEnumerable<MaintenanceMessage>> Update(IEnumerable<MaintenanceMessage> messages, int requestorId)
        {
            await DataAccessSecurity.CheckSupportAccess(requestorId);
            if (messages.Any())
            {
                using (var ctx = await AuthContext.GetContext())
                {
                    // Gathers one change set per message so that all edits are logged in a single
                    // call.
                    var logs = new TypedLogChangeSetCollection<MaintenanceMessage>();
                    foreach (var message in messages)
                    { 
                        var changeSet = new TypedLogChangeSet<MaintenanceMessage>(message.ID, message.ID.ToString(), message.ID.ToString(), message);
                        // A message with ID 0 has never been inserted, so it must go through Add
                        // instead.
                        if (message.ID == 0) throw new Exception("A new maintenance message cannot be updated, it must be inserted");

                        // If no stored row has this ID, a fresh untracked object is used instead.
                        // Changes are still recorded in the change set, but nothing is saved for
                        // that ID.
                        MaintenanceMessage currMessage = await ctx.MaintenanceMessages.FirstOrDefaultAsync(a => a.ID == message.ID) ?? new MaintenanceMessage();
                        // Only these six properties are passed to LoggedChange with the stored
                        // copy. Other incoming properties, such as RecycledOn, are not handed
                        // over.
                        changeSet.LoggedChange(currMessage, message, nameof(currMessage.Message));
                        changeSet.LoggedChange(currMessage, message, nameof(currMessage.DisableAccess));
                        changeSet.LoggedChange(currMessage, nameof(currMessage.StartDate), message.StartDate);
                        changeSet.LoggedChange(currMessage, nameof(currMessage.EndDate), message.EndDate);
                        changeSet.LoggedChange(currMessage, nameof(currMessage.DownStartDate), message.DownStartDate);
                        changeSet.LoggedChange(currMessage, nameof(currMessage.DownEndDate), message.DownEndDate);
                        currMessage.EditedBy = requestorId; // Force current user in case false data has been sent
                        currMessage.EditedOn = DatesAndTimes.Now;

                        logs.Add(changeSet);
                    } // foreach

                    // The log goes through a separate TDSContext and is saved before the main
                    // context. The log can therefore persist even if the later save fails.
                    using (var ctx2 = new TDSContext())
                    {
                        await Log.LogTypedChangeSet(Log.Operation.Edit, Log.DataType.MaintenanceMessage, logs, requestorId, ctx2);
                        await ctx2.SaveChangesAsync();
                    }

                    await ctx.SaveChangesAsync();
                } // using (var ctx = await AuthContext.GetContext())
            }

            // Returns the incoming objects, not the tracked entities that were saved.
            return messages;
        }

        /// <summary>
        /// Marks a MaintenanceMessage as deleted
        /// </summary>
        public static async Task Recycle(int id, int requestorId)
        {
            await Recycle([id], requestorId);
        }

        /// <summary>
        /// Marks MaintenanceMessages as deleted
        /// </summary>
        public static async Task Recycle(int[] ids, int requestorId)
        {
            await DataAccessSecurity.CheckSupportAccess(requestorId);

            using (var ctx = await AuthContext.GetContext())
            {
                // IDs with no matching row are skipped, and repeated IDs match a row only once.
                // Messages that are already recycled get their RecycledOn and RecycledBy
                // overwritten.
                MaintenanceMessage[] messages = await ctx.MaintenanceMessages.Where(a => ids.Contains(a.ID)).ToArrayAsync();
                foreach (MaintenanceMessage message in messages)
                {
                    message.RecycledOn = DatesAndTimes.Now;
                    message.RecycledBy = requestorId;
                }

                // The log receives the messages after their recycle fields have been set.
                await Log.MultiLog(Log.Operation.Recycle, Log.DataType.MaintenanceMessage, "ID", "ID", "ID", "ID",messages.ToArray(), requestorId);

                await ctx.SaveChangesAsync();
            }


        }


        /// <summary>
        /// Restores marked for deletion MaintenanceMessage 
        /// </summary>
        public static async Task Restore(int id, int requestorId)
        {
            await Restore([id], requestorId);
        }

        /// <summary>
        /// Restores MaintenanceMessage marked for deletion 
        /// </summary>
        public static async Task Restore(int[] ids, int requestorId)
        {
            await DataAccessSecurity.CheckSupportAccess(requestorId);
            using (var ctx = await AuthContext.GetContext())
            {
                // Both fields are cleared even for messages that were never recycled, and those
                // messages are still logged as restored.
                MaintenanceMessage[] messages = await ctx.MaintenanceMessages.Where(a => ids.Contains(a.ID)).ToArrayAsync();
                foreach (MaintenanceMessage message in messages)
                {
                    message.RecycledOn = null;
                    message.RecycledBy = null;
                }

                await Log.MultiLog(Log.Operation.Restore, Log.DataType.MaintenanceMessage, "ID", "ID", "ID", "ID",messages.ToArray(), requestorId);

                await ctx.SaveChangesAsync();

            }


        }

        /// <summary>
        /// Permanently deletes a MaintenanceMessage
        /// </summary>
        public static async Task Delete(int id, int requestorId)
        {
            await Delete([id], requestorId);
        }



        /// <summary>
        /// Permanently deletes MaintenanceMessages
        /// </summary>
        public static async Task Delete(int[] ids, int requestorId)
        {
            await DataAccessSecurity.CheckSupportAccess(requestorId);

            using (var ctx = await AuthContext.GetContext())
            {
                // Unlike Recycle, this removes rows outright. Restore cannot bring back messages
                // deleted here.
                var messages = await ctx.MaintenanceMessages.Where(a => ids.Contains(a.ID)).ToArrayAsync();

                ctx.MaintenanceMessages.RemoveRange(messages);

                // The removed entities are logged after RemoveRange but before the save.
                await Log.MultiLog(Log.Operation.Delete, Log.DataType.MaintenanceMessage, "ID", "ID", "ID", "ID", messages, requestorId);

                await ctx.SaveChangesAsync(); // Save
            }

        }
    }
}
