namespace SelteRia.Services
{
    /// <summary>
    /// Shapes between a client's call and 005's method: a list the client sends where 005 takes one item a call (in
    /// order, as the items were sent), and a reply the client expects where 005 returns nothing.
    /// </summary>
    public static class EachItem
    {
        public static async Task<IEnumerable<TResult>> OneByOne<T, TResult>(this IEnumerable<T> items, Func<T, Task<TResult>> call)
        {
            var results = new List<TResult>();
            foreach (var item in items ?? [])
                results.Add(await call(item));
            return results;
        }

        public static async Task OneByOne<T>(this IEnumerable<T> items, Func<T, Task> call)
        {
            foreach (var item in items ?? [])
                await call(item);
        }

        /// <summary>Does the first job, then answers with the second (a re-read of what the first wrote).</summary>
        public static async Task<TResult> Then<TResult>(this Task first, Func<Task<TResult>> next)
        {
            await first;
            return await next();
        }
    }
}
