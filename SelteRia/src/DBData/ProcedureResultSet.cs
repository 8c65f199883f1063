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
        /// The rows of the next result set mapped to T not read yet (two sets of one type are read in their order);
        /// empty when the procedure returned none.
        /// </summary>
        public IEnumerable<T> GetResult<T>()
        {
            var index = sets.FindIndex(s => s.Type == typeof(T));
            if (index < 0)
                return Enumerable.Empty<T>();
            var rows = sets[index].Rows;
            sets.RemoveAt(index);
            return rows.Cast<T>();
        }
    }

    /// <summary>
    /// Runs stored procedures on a context's connection (and its current transaction).
    /// On the PostgreSQL stand-in (Npgsql) each procedure is a function of the same name (stubs/PostgreSQL/Procedures):
    /// it is called with named notation, SELECT * FROM Name("param" => @Param, …) (names in lower case, as PostgreSQL folds
    /// the function's unquoted parameter names), its rows being the result set;
    /// OUTPUT parameters are not passed, they come back as the columns (named as they are) of its one row;
    /// a procedure of several result sets returns SETOF refcursor, one (unnamed) cursor a set in the order of the type
    /// list, each fetched (FETCH ALL) inside a transaction. StoredProcedureCollection's EXEC forms call SELECT Name(@p0, …)
    /// positionally, the one value standing for the RETURN status or the OUTPUT value (an integer, 0, where the
    /// procedure returns nothing else).
    /// </summary>
    public static class StoredProcedureExtensions
    {
        public static async Task<ProcedureResultSet> MultipleResultStoredProcedure(this DbContext context, string procName, DbParameter[] parameters, Type[] resultTypes)
        {
            var result = new ProcedureResultSet();
            // Stand-in: several result sets come as cursors (see the class summary), fetched in a transaction.
            var cursors = context.Database.IsNpgsql() && resultTypes.Length > 1;
            await using var transaction = cursors && context.Database.CurrentTransaction == null ? await context.Database.BeginTransactionAsync() : null;
            await using var command = await CreateCommand(context, procName, parameters);
            await using var reader = await command.ExecuteReaderAsync();
            if (cursors)
            {
                var names = new List<string>();
                while (await reader.ReadAsync())
                    names.Add(reader.GetString(0));
                await reader.CloseAsync();
                foreach (var (name, type) in names.Zip(resultTypes))
                {
                    await using var fetch = context.Database.GetDbConnection().CreateCommand();
                    fetch.CommandText = "FETCH ALL IN \"" + name.Replace("\"", "\"\"") + "\"";
                    fetch.Transaction = context.Database.CurrentTransaction.GetDbTransaction();
                    fetch.CommandTimeout = command.CommandTimeout;
                    await using var cursor = await fetch.ExecuteReaderAsync();
                    result.Add(type, await ReadRows(cursor, type));
                }
                if (transaction != null)
                    await transaction.CommitAsync();
                return result;
            }
            var i = 0;
            do
            {
                if (i >= resultTypes.Length)
                    break;
                var type = resultTypes[i++];
                result.Add(type, await ReadRows(reader, type));
            } while (await reader.NextResultAsync());
            return result;
        }

        private static async Task<IList> ReadRows(DbDataReader reader, Type type)
        {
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
            return rows;
        }

        public static async Task<int?> NoResultStoredProcedure(this DbContext context, string procName, DbParameter[] parameters)
        {
            await using var command = await CreateCommand(context, procName, parameters);
            if (!context.Database.IsNpgsql())
                return await command.ExecuteNonQueryAsync();
            // On the stand-in the OUTPUT parameters come back as the columns of the function's one row, named as they are.
            await using var reader = await command.ExecuteReaderAsync();
            if (await reader.ReadAsync())
                foreach (var p in parameters.Where(p => p.Direction != ParameterDirection.Input))
                    p.Value = reader[p.ParameterName.TrimStart('@')];
            return reader.RecordsAffected;
        }

        private static async Task<DbCommand> CreateCommand(DbContext context, string procName, DbParameter[] parameters)
        {
            var connection = context.Database.GetDbConnection();
            if (connection.State != ConnectionState.Open)
                await context.Database.OpenConnectionAsync();
            var command = connection.CreateCommand();
            command.CommandText = procName;
            command.CommandType = CommandType.StoredProcedure;
            // On the PostgreSQL stand-in a procedure is a function of the same name (stubs/PostgreSQL/Procedures), called with
            // named notation on the command's own parameters; OUTPUT parameters are not passed but come back as columns.
            var npgsql = context.Database.IsNpgsql();
            if (npgsql)
            {
                var inputs = (parameters ?? Array.Empty<DbParameter>()).Where(p => p.Direction != ParameterDirection.Output).Select(p => p.ParameterName.TrimStart('@')).ToArray();
                command.CommandText = "SELECT * FROM " + procName + "(" + string.Join(", ", inputs.Select(n => "\"" + n.ToLowerInvariant() + "\" => @" + n)) + ")";
                command.CommandType = CommandType.Text;
            }
            command.Transaction = context.Database.CurrentTransaction?.GetDbTransaction();
            if (context.Database.GetCommandTimeout() is int timeout)
                command.CommandTimeout = timeout;
            foreach (var p in parameters ?? Array.Empty<DbParameter>())
            {
                // A parameter left null would count as not supplied; the procedure gets NULL.
                p.Value ??= DBNull.Value;
                if (!npgsql)
                    command.Parameters.Add(p);
                else if (p.Direction != ParameterDirection.Output)
                {
                    var copy = command.CreateParameter();
                    copy.ParameterName = p.ParameterName.TrimStart('@');
                    copy.Value = p.Value;
                    command.Parameters.Add(copy);
                }
            }
            return command;
        }
    }
}
