using System.Collections;
using System.Data;
using System.Data.Common;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Storage;

namespace SelteRia.DBData
{
    /// <summary>
    /// The result sets of one stored procedure call, each mapped to the type given in the same
    /// position of the call's type list.
    /// </summary>
    public class ProcedureResultSet
    {
        private readonly List<(Type Type, IList Rows)> sets = new();

        internal void Add(Type type, IList rows) => sets.Add((type, rows));

        /// <summary>
        /// The rows of the first result set mapped to T; empty when the procedure returned none.
        /// </summary>
        public IEnumerable<T> GetResult<T>()
        {
            var set = sets.FirstOrDefault(s => s.Type == typeof(T));
            return set.Rows == null ? Enumerable.Empty<T>() : set.Rows.Cast<T>();
        }
    }

    /// <summary>
    /// Runs stored procedures on a context's connection (and its current transaction).
    /// </summary>
    public static class StoredProcedureExtensions
    {
        public static async Task<ProcedureResultSet> MultipleResultStoredProcedure(this DbContext context, string procName, DbParameter[] parameters, Type[] resultTypes)
        {
            var result = new ProcedureResultSet();
            await using var command = await CreateCommand(context, procName, parameters);
            await using var reader = await command.ExecuteReaderAsync();
            var i = 0;
            do
            {
                if (i >= resultTypes.Length)
                    break;
                var type = resultTypes[i++];
                var rows = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
                var columns = Enumerable.Range(0, reader.FieldCount)
                    .Select(c => (Index: c, Property: type.GetProperty(reader.GetName(c), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)))
                    .Where(c => c.Property != null && c.Property.CanWrite).ToArray();
                while (await reader.ReadAsync())
                {
                    var row = Activator.CreateInstance(type);
                    foreach (var (index, property) in columns)
                    {
                        var value = reader.GetValue(index);
                        if (value == DBNull.Value)
                            continue;
                        var target = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                        property.SetValue(row, target.IsEnum ? Enum.ToObject(target, value)
                            : target.IsInstanceOfType(value) ? value : Convert.ChangeType(value, target));
                    }
                    rows.Add(row);
                }
                result.Add(type, rows);
            } while (await reader.NextResultAsync());
            return result;
        }

        public static async Task<int?> NoResultStoredProcedure(this DbContext context, string procName, DbParameter[] parameters)
        {
            await using var command = await CreateCommand(context, procName, parameters);
            return await command.ExecuteNonQueryAsync();
        }

        private static async Task<DbCommand> CreateCommand(DbContext context, string procName, DbParameter[] parameters)
        {
            var connection = context.Database.GetDbConnection();
            if (connection.State != ConnectionState.Open)
                await context.Database.OpenConnectionAsync();
            var command = connection.CreateCommand();
            command.CommandText = procName;
            command.CommandType = CommandType.StoredProcedure;
            command.Transaction = context.Database.CurrentTransaction?.GetDbTransaction();
            if (context.Database.GetCommandTimeout() is int timeout)
                command.CommandTimeout = timeout;
            foreach (var p in parameters ?? Array.Empty<DbParameter>())
            {
                // A parameter left null would count as not supplied; the procedure gets NULL.
                p.Value ??= DBNull.Value;
                command.Parameters.Add(p);
            }
            return command;
        }
    }
}
