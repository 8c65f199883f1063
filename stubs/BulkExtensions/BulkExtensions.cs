// Stands in for the EFCore.BulkExtensions package (not served): the bulk calls SelteRia makes on
// DbContexts and DbSets. Each does the real write through EF Core (AddRange / SaveChanges) in one
// go, then stops tracking what it wrote, as a bulk insert that bypasses the change tracker would.
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace EFCore.BulkExtensions
{
    public static class DbContextBulkExtensions
    {
        public static async Task BulkInsertAsync<T>(this DbContext context, IEnumerable<T> entities, CancellationToken cancellationToken = default) where T : class
        {
            var list = entities.ToList();
            context.Set<T>().AddRange(list);
            await context.SaveChangesAsync(cancellationToken);
            foreach (var e in list)
                context.Entry(e).State = EntityState.Detached;
        }

        public static Task BulkInsertAsync<T>(this DbSet<T> set, IEnumerable<T> entities, CancellationToken cancellationToken = default) where T : class
            => set.GetService<ICurrentDbContext>().Context.BulkInsertAsync(entities, cancellationToken);

        public static Task BulkInsertOptimizedAsync<T>(this DbSet<T> set, IEnumerable<T> entities, CancellationToken cancellationToken = default) where T : class
            => set.BulkInsertAsync(entities, cancellationToken);
    }

    /// <summary>
    /// Writes rows in batches: a row whose key is unset, or matches no stored row, is inserted; a
    /// row whose key matches a stored (or tracked) row updates that row's values.
    /// </summary>
    public static class BulkOperationsHelper
    {
        public static async Task BulkInsertOrUpdateOrDeleteAsync<T>(DbContext context, IEnumerable<T> entities, int batchSize = 5000) where T : class
        {
            var key = context.Model.FindEntityType(typeof(T)).FindPrimaryKey();
            var set = context.Set<T>();
            foreach (var batch in entities.Chunk(batchSize))
            {
                foreach (var e in batch)
                {
                    var keyValues = key.Properties.Select(p => p.PropertyInfo.GetValue(e)).ToArray();
                    var unset = keyValues.Any(v => v == null || v.Equals(Activator.CreateInstance(v.GetType())));
                    var stored = unset ? null : await set.FindAsync(keyValues);
                    if (stored == null)
                        set.Add(e);
                    else
                        context.Entry(stored).CurrentValues.SetValues(e);
                }
                await context.SaveChangesAsync();
            }
        }
    }
}
