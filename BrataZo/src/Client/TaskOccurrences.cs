/*
 * Static wrappers over the TaskOccurrencesClient service proxy for the occurrences of a scheduled
 * task. They list live and recycled occurrences, fetch, create, add and update them, and move them
 * between recycled, restored and deleted states. Every method opens a fresh
 * ServicesClient<TaskOccurrencesClient> inside a using block, awaits a single call, and disposes
 * the client after that call completes, so the methods share no state. Single-id and array-of-ids
 * variants exist side by side; the array variants pass the whole array in one request.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BrataZo.Services;
using Task = System.Threading.Tasks.Task;

namespace BrataZo.Client
{
    public class TaskOccurrences
    {
        public static async Task<IEnumerable<Occurrence>> ListForTask(int taskId)
        {
            // Starting value only. It is overwritten by the awaited result, and a failing call
            // throws instead of returning this empty sequence.
            var occurrences = new Occurrence[0] as IEnumerable<Occurrence>;
            using (var client = new ServicesClient<TaskOccurrencesClient>())
            {
                occurrences = await client.GetClient().TaskOccurrences_ListForTaskAsync(taskId);
            }
            return occurrences;
        }



        /// <summary>
        /// Takes the same taskId as ListForTask but calls the recycled-listing endpoint, so the two
        /// lists come from separate requests.
        /// </summary>
        public static async Task<IEnumerable<Occurrence>> ListRecycledForTask(int taskId)
        {
            var occurrences = new Occurrence[0] as IEnumerable<Occurrence>;
            using (var client = new ServicesClient<TaskOccurrencesClient>())
            {
                occurrences = await client.GetClient().TaskOccurrences_ListRecycledForTaskAsync(taskId);
            }
            return occurrences;
        }



        public static async Task<Occurrence> Get(int occurrenceId)
        {
            Occurrence occurrence;
            using (var client = new ServicesClient<TaskOccurrencesClient>())
            {
                occurrence = await client.GetClient().TaskOccurrences_GetAsync(occurrenceId);
            }
            return occurrence;
        }



        /// <summary>
        /// Only requests an occurrence for taskId and returns it; Add is the separate call that
        /// takes a sequence of occurrences.
        /// </summary>
        public static async Task<Occurrence> New(int taskId)
        {
            Occurrence occurrence;
            using (var client = new ServicesClient<TaskOccurrencesClient>())
            {
                occurrence = await client.GetClient().TaskOccurrences_NewAsync(taskId);
            }
            return occurrence;
        }



        public static async Task<IEnumerable<Occurrence>> Add(IEnumerable<Occurrence> occurrences)
        {
            var records = new Occurrence[0] as IEnumerable<Occurrence>;
            using (var client = new ServicesClient<TaskOccurrencesClient>())
            {
                records = await client.GetClient().TaskOccurrences_AddAsync(occurrences);
            }
            return records;
        }



        public static async Task<IEnumerable<Occurrence>> Update(IEnumerable<Occurrence> occurrences)
        {
            var records = new Occurrence[0] as IEnumerable<Occurrence>;
            using (var client = new ServicesClient<TaskOccurrencesClient>())
            {
                records = await client.GetClient().TaskOccurrences_UpdateAsync(occurrences);
            }
            return records;
        }



        /// <summary>
        /// Recycle and Restore take one id per request; RecycleAll and RestoreAll below send a
        /// whole array in a single request instead of looping.
        /// </summary>
        public static async Task Recycle(int occurrenceId)
        {
            using (var client = new ServicesClient<TaskOccurrencesClient>())
            {
                await client.GetClient().TaskOccurrences_RecycleAsync(occurrenceId);
            }
        }



        /// <summary>
        /// The array is handed over as is; an empty or duplicated id list is not checked here and
        /// goes straight to the service.
        /// </summary>
        public static async Task RecycleAll(int[] occurrenceIds)
        {
            using (var client = new ServicesClient<TaskOccurrencesClient>())
            {
                await client.GetClient().TaskOccurrences_RecycleAllAsync(occurrenceIds);
            }
        }



        public static async Task Restore(int occurrenceId)
        {
            using (var client = new ServicesClient<TaskOccurrencesClient>())
            {
                await client.GetClient().TaskOccurrences_RestoreAsync(occurrenceId);
            }
        }



        public static async Task RestoreAll(int[] occurrenceIds)
        {
            using (var client = new ServicesClient<TaskOccurrencesClient>())
            {
                await client.GetClient().TaskOccurrences_RestoreAllAsync(occurrenceIds);
            }
        }



        /// <summary>
        /// Delete goes to its own endpoint, separate from Recycle; nothing here requires an
        /// occurrence to be recycled first.
        /// </summary>
        public static async Task Delete(int occurrenceId)
        {
            using (var client = new ServicesClient<TaskOccurrencesClient>())
            {
                await client.GetClient().TaskOccurrences_DeleteAsync(occurrenceId);
            }
        }



        public static async Task DeleteAll(int[] occurrenceIds)
        {
            using (var client = new ServicesClient<TaskOccurrencesClient>())
            {
                await client.GetClient().TaskOccurrences_DeleteAllAsync(occurrenceIds);
            }
        }
    }
}
