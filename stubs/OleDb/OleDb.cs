// Stands in for System.Data.OleDb (the OLE DB provider of the Access database engine, which runs only on Windows):
// the members SelteRia calls to read and write V8 timetable, options and organiser files (FileIO/MDBFileAdapter,
// Business/ImportExport). The work is done on a SQLite database at the connection string's Data Source through
// Microsoft.Data.Sqlite, so a V8 file is kept in this form, a SQLite database, not an Access one. A column's declared
// type names its OleDbType (e.g. "Boolean", "Guid", "VarChar(50)"): values are read back as that type's .NET value.
using System.Data;
using System.Data.Common;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    public enum OleDbType { BigInt, Binary, Boolean, Char, Date, DBTime, Decimal, Double, Guid, Integer, Single, VarChar }

    public sealed class OleDbConnection : IDisposable
    {
        internal readonly SqliteConnection Sqlite;

        /// <summary>Opens the existing file named by Data Source (the other keywords, e.g. Provider, are not read).</summary>
        public OleDbConnection(string connectionString)
        {
            var keywords = new DbConnectionStringBuilder { ConnectionString = connectionString };
            Sqlite = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = (string)keywords["Data Source"], Mode = SqliteOpenMode.ReadWrite, Pooling = false }.ToString());
        }

        public ConnectionState State => Sqlite.State;
        public void Open() => Sqlite.Open();
        public void Close() => Sqlite.Close();
        public void Dispose() => Sqlite.Dispose();

        /// <summary>
        /// The "Columns" collection of the table the third restriction names: COLUMN_NAME, IS_NULLABLE and, for a text
        /// column, CHARACTER_MAXIMUM_LENGTH (its declared length, else the longest text the database takes).
        /// </summary>
        public DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            if (collectionName != "Columns") throw new ArgumentException($"The schema collection {collectionName} is not served", nameof(collectionName));
            var schema = new DataTable(collectionName);
            schema.Columns.Add("COLUMN_NAME", typeof(string));
            schema.Columns.Add("IS_NULLABLE", typeof(bool));
            schema.Columns.Add("CHARACTER_MAXIMUM_LENGTH", typeof(long));
            using var command = Sqlite.CreateCommand();
            command.CommandText = "SELECT name, type, \"notnull\" FROM pragma_table_info($table)";
            command.Parameters.AddWithValue("$table", restrictionValues[2]);
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                var (type, length) = DeclaredType(reader.GetString(1));
                object maximum = DBNull.Value;
                if (type is OleDbType.VarChar or OleDbType.Char)
                    maximum = length ?? SQLitePCL.raw.sqlite3_limit(Sqlite.Handle, SQLitePCL.raw.SQLITE_LIMIT_LENGTH, -1);
                schema.Rows.Add(reader.GetString(0), reader.GetInt64(2) == 0, maximum);
            }
            return schema;
        }

        /// <summary>The OleDbType a declared column type names ("VarChar(50)": VarChar, length 50), null for another type.</summary>
        internal static (OleDbType? Type, long? Length) DeclaredType(string declared)
        {
            int open = declared.IndexOf('(');
            string name = (open < 0 ? declared : declared[..open]).Trim();
            long? length = open < 0 ? null : long.Parse(declared[(open + 1)..].Split(',', ')')[0], CultureInfo.InvariantCulture);
            return (Enum.TryParse(name, true, out OleDbType type) ? type : null, length);
        }
    }

    public sealed class OleDbParameter
    {
        public OleDbParameter(string name, object value) { ParameterName = name; Value = value; }
        internal OleDbParameter(string name, OleDbType type) { ParameterName = name; OleDbType = type; }

        internal string ParameterName { get; }
        internal OleDbType? OleDbType { get; }
        public object Value { get; set; }

        /// <summary>The value as the parameter's type stores it: a GUID as its text, the others as that type's value.</summary>
        internal object Stored()
        {
            if (Value == null || Value == DBNull.Value) return DBNull.Value;
            return OleDbType switch
            {
                OleDb.OleDbType.BigInt => Convert.ToInt64(Value),
                OleDb.OleDbType.Integer => Convert.ToInt32(Value),
                OleDb.OleDbType.Boolean => Convert.ToBoolean(Value),
                OleDb.OleDbType.Date => Convert.ToDateTime(Value),
                OleDb.OleDbType.Decimal => Convert.ToDecimal(Value),
                OleDb.OleDbType.Double => Convert.ToDouble(Value),
                OleDb.OleDbType.Single => Convert.ToSingle(Value),
                OleDb.OleDbType.Char or OleDb.OleDbType.VarChar => Convert.ToString(Value, CultureInfo.InvariantCulture),
                _ => Value is Guid guid ? guid.ToString() : Value
            };
        }
    }

    public sealed class OleDbParameterCollection
    {
        internal readonly List<OleDbParameter> Items = new();

        public OleDbParameter Add(string parameterName, OleDbType oleDbType)
        {
            var parameter = new OleDbParameter(parameterName, oleDbType);
            Items.Add(parameter);
            return parameter;
        }

        public void AddRange(OleDbParameter[] values) => Items.AddRange(values);
        public void Clear() => Items.Clear();
    }

    public sealed class OleDbCommand : IDisposable
    {
        public OleDbCommand() { }
        public OleDbCommand(string cmdText, OleDbConnection connection) { CommandText = cmdText; Connection = connection; }

        public string CommandText { get; set; }
        public CommandType CommandType { get; set; } = CommandType.Text;
        public OleDbConnection Connection { get; set; }
        public OleDbParameterCollection Parameters { get; } = new();

        /// <summary>Runs the statement with its parameters bound by name; the rows it changed come back.</summary>
        public int ExecuteNonQuery()
        {
            if (CommandType != CommandType.Text) throw new NotSupportedException($"Command type {CommandType} is not served");
            using var command = Connection.Sqlite.CreateCommand();
            command.CommandText = CommandText;
            foreach (var parameter in Parameters.Items)
                command.Parameters.AddWithValue(parameter.ParameterName, parameter.Stored());
            return command.ExecuteNonQuery();
        }

        public void Dispose() { }
    }

    public sealed class OleDbDataAdapter : IDisposable
    {
        private readonly string _selectCommandText;
        private readonly OleDbConnection _connection;

        public OleDbDataAdapter(string selectCommandText, OleDbConnection selectConnection)
        {
            _selectCommandText = selectCommandText;
            _connection = selectConnection;
        }

        /// <summary>
        /// Adds the query's rows to the table, each column typed by its declared OleDbType (Boolean: bool, Guid: Guid,
        /// Date: DateTime, DBTime: TimeSpan, ...), a column of another type as SQLite holds it.
        /// </summary>
        public int Fill(DataTable dataTable)
        {
            using var command = _connection.Sqlite.CreateCommand();
            command.CommandText = _selectCommandText;
            using var reader = command.ExecuteReader();
            var types = new OleDbType?[reader.FieldCount];
            for (int i = 0; i < reader.FieldCount; i++)
            {
                types[i] = OleDbConnection.DeclaredType(reader.GetDataTypeName(i)).Type;
                if (!dataTable.Columns.Contains(reader.GetName(i)))
                    dataTable.Columns.Add(reader.GetName(i), ClrType(types[i]));
            }
            int rows = 0;
            while (reader.Read())
            {
                DataRow row = dataTable.NewRow();
                for (int i = 0; i < reader.FieldCount; i++)
                    row[reader.GetName(i)] = reader.IsDBNull(i) ? DBNull.Value : types[i] switch
                    {
                        OleDbType.BigInt => reader.GetInt64(i),
                        OleDbType.Integer => reader.GetInt32(i),
                        OleDbType.Boolean => reader.GetBoolean(i),
                        OleDbType.Date => reader.GetDateTime(i),
                        OleDbType.DBTime => reader.GetTimeSpan(i),
                        OleDbType.Decimal => reader.GetDecimal(i),
                        OleDbType.Double => reader.GetDouble(i),
                        OleDbType.Single => reader.GetFloat(i),
                        OleDbType.Guid => reader.GetGuid(i),
                        OleDbType.Char or OleDbType.VarChar => reader.GetString(i),
                        _ => reader.GetValue(i)
                    };
                dataTable.Rows.Add(row);
                rows++;
            }
            return rows;
        }

        private static Type ClrType(OleDbType? type) => type switch
        {
            OleDbType.BigInt => typeof(long),
            OleDbType.Integer => typeof(int),
            OleDbType.Boolean => typeof(bool),
            OleDbType.Date => typeof(DateTime),
            OleDbType.DBTime => typeof(TimeSpan),
            OleDbType.Decimal => typeof(decimal),
            OleDbType.Double => typeof(double),
            OleDbType.Single => typeof(float),
            OleDbType.Guid => typeof(Guid),
            OleDbType.Char or OleDbType.VarChar => typeof(string),
            OleDbType.Binary => typeof(byte[]),
            _ => typeof(object)
        };

        public void Dispose() { }
    }
}
