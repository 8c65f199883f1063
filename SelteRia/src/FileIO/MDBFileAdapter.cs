/*
 * Moves mapped objects in and out of an Access-style database file through OleDb, building each
 * connection string from the "MDBConnstring" setting with the file path put in its {0} slot.
 * Reading selects the distinct mapped columns of the mapped table into DataRows and pads them with
 * blank rows up to the mapping's minimum count. Each row then becomes a new U by matching property
 * names, with filtering, type conversion and per-field defaults. Writing first reads the table's
 * column schema and then issues one parameterized INSERT per object. Clearing deletes every row of
 * the mapped table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using SelteRia.Configuration;
using ZenvaFen.Settings;

namespace SelteRia.FileIO
{
    /// <summary>
    /// Every database call opens its own connection and closes it in a finally block before
    /// returning, so no connection is kept between calls.
    /// </summary>
    public class MDBFileAdapter : FileAdapter<DataRow>
    {
        public MDBFileAdapter(int schoolId, string filePath, string token, Microsoft.Extensions.Logging.ILogger logger)
            : base(schoolId, filePath, token, MappingDefinition.MappingType.MDB, logger)
        {
        }

        /// <summary>
        /// Load the specified data set
        /// </summary>
        protected override IEnumerable<DataRow> LoadDataSource<U>()
        {
            // Starts empty so that a mapping with an empty Source runs no query and yields only
            // the padding rows added below.
            List<DataRow> dataSource = new List<DataRow>();

            //query fields used for this type
            ObjectFieldMappings mappings = GetObjectMapping(typeof(U));

            // Created outside the query block so the padding loop can call NewRow even when no
            // query ran; in that case the table has no columns and the padded rows carry no
            // fields.
            DataTable data = new DataTable();

            if (mappings.Source.Length > 0)              //if not nothing defined for this source
            {
                // The setting is a format string; {0} is replaced by the file path given at
                // construction.
                using (OleDbConnection conn = new OleDbConnection(string.Format(Settings.GetSetting("MDBConnstring"), _filePath)))
                {
                    try
                    {
                        conn.Open();

                        // DISTINCT collapses rows that are identical across every selected column,
                        // so duplicate source records reach the reader only once.
                        using (OleDbDataAdapter da = new OleDbDataAdapter(String.Format("SELECT DISTINCT {0} FROM [{1}]", BuildFieldString(mappings), mappings.Source), conn))
                        {
                            da.Fill(data);
                        }
                        // Copies the filled rows into a list so padding rows can be appended
                        // without adding them to the table itself.
                        dataSource = data.Rows.Cast<DataRow>().Select(p => p).ToList<DataRow>();
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    finally
                    {
                        if (conn.State != ConnectionState.Closed)
                        {
                            conn.Close();
                        }
                    }
                }
            }

            // add rows if minimum instances is > than the results from above select statement
            while (dataSource.Count() < mappings.MinimumInstances)
            {
                // NewRow gives a detached row with the table's columns, each holding DBNull, so
                // ReadSingleObject sees every mapped field as null and falls through to its
                // defaults. Example: the query returns 1 row and MinimumInstances is 3, so two
                // blank rows are added.
                dataSource.Add(data.NewRow());
            }

            IEnumerable<DataRow> results = dataSource;
            return results;
        }

        /// <summary>
        /// Clears the selected data source
        /// </summary>
        public override void ClearDataSource<U>()
        {
            //query fields used for this type
            ObjectFieldMappings mappings = GetObjectMapping(typeof(U));

            // An ignored mapping deletes nothing; otherwise the DELETE has no WHERE clause and
            // empties the whole mapped table.
            if (!mappings.Ignore)
            {
                using (OleDbConnection conn = new OleDbConnection(string.Format(Settings.GetSetting("MDBConnstring"), _filePath)))
                {
                    try
                    {
                        conn.Open();

                        using (OleDbCommand cmd = new OleDbCommand(String.Format("DELETE FROM [{0}]", mappings.Source), conn))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    finally
                    {
                        if (conn.State != ConnectionState.Closed)
                        {
                            conn.Close();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the bracketed column list for the SELECT, using the same filter (not ignored,
        /// non-empty Source) that ReadSingleObject uses when it indexes the row, so every column
        /// read here is one that was selected.
        /// </summary>
        private string BuildFieldString(ObjectFieldMappings mappings)
        {
            StringBuilder sqlBldr = new StringBuilder();
            string comma = string.Empty;

            // setng filtering for the source for the field list
            foreach (FieldMapping fieldMapping in mappings.Fields.Where(p => p.Ignore.Equals(false) && p.Source.Length > 0))
            {
                // Example: fields with sources Id and Name give "[Id],[Name]"; the comma is empty
                // only before the first entry.
                sqlBldr.AppendFormat("{0}[{1}]", comma, fieldMapping.Source);
                comma = ",";
            }

            return sqlBldr.ToString();
        }

        protected override U ReadSingleObject<U>(DataRow sourceData)
        {
            Type objectType = typeof(U);
            U returnObject = Activator.CreateInstance<U>();

            try
            {
                ObjectFieldMappings mappings = GetObjectMapping(objectType);
                // Because && binds tighter than ||, the filter runs when a non-empty Condition
                // exists or when the mapping is marked Ignore; a rejected row returns default(U),
                // which is null for reference types.
                if (mappings.Condition != null && mappings.Condition.Length > 0 || mappings.Ignore)
                {
                    if (!mappings.Filter.Evaluate(sourceData))
                    {
                        return default(U);
                    }
                }
                foreach (FieldMapping fieldMapping in mappings.Fields.Where(p => !p.Ignore))
                {
                    // The property is looked up by the mapping's Target name on U.
                    PropertyInfo pi = objectType.GetProperty(fieldMapping.Target);
                    object value = null;
                    if (fieldMapping.Source.Length > 0)
                    {
                        value = sourceData[fieldMapping.Source];
                        if (value == DBNull.Value)
                        {
                            value = null;
                        }
                        if (value != null)
                        {
                            // When the column's runtime type differs from the property type, the
                            // value goes through its string form and the property type's
                            // TypeDescriptor converter. Example: an int 5 read into a long
                            // property becomes "5" and then 5L; an int read into an int? property
                            // also differs in type and passes through the nullable converter.
                            if (value.GetType() != pi.PropertyType)
                            {
                                value = value.ToString();
                                if (pi.PropertyType != typeof(string))
                                {
                                    value = System.ComponentModel.TypeDescriptor.GetConverter(pi.PropertyType).ConvertFrom(value);
                                }
                            }
                        }
                    }
                    // Defaults apply only when the column gave null or the field has no Source. A
                    // first default with an empty MatchField is used unconditionally; otherwise
                    // every default is tested and a later match overwrites an earlier one.
                    if (value == null && fieldMapping.Defaults != null && fieldMapping.Defaults.Any())
                    {
                        if (fieldMapping.Defaults.First().MatchField.Length == 0)
                        {
                            value = System.ComponentModel.TypeDescriptor.GetConverter(pi.PropertyType).ConvertFrom(fieldMapping.Defaults.First().Value);
                        }
                        else
                        {
                            foreach (var fieldDefault in fieldMapping.Defaults)
                            {
                                // A default matches when its MatchValue equals the other column's
                                // text, or when that column is DBNull and MatchValue is empty.
                                // Example: defaults for Type "A" giving "1" and Type "B" giving
                                // "2", with Type "B" in the row, set the property from "2".
                                if (sourceData[fieldDefault.MatchField] == DBNull.Value && fieldDefault.MatchValue.Length == 0 || sourceData[fieldDefault.MatchField].ToString() == fieldDefault.MatchValue)
                                {
                                    value = System.ComponentModel.TypeDescriptor.GetConverter(pi.PropertyType).ConvertFrom(fieldDefault.Value);
                                }
                            }
                        }
                    }
                    pi.SetValue(returnObject, value, null);
                }
            }
            catch (Exception ex)
            {
                // The original message and stack trace are folded into the text of the new
                // exception.
                throw new Exception(String.Format("An error occurred reading mdb data {0}: {1}", ex.Message, ex.StackTrace));
            }

            return returnObject;
        }

        /// <summary>
        /// Returns one row per column of the table, including the IS_NULLABLE and
        /// CHARACTER_MAXIMUM_LENGTH values that the INSERT builder relies on.
        /// </summary>
        protected DataTable GetTableSchema(string tableName)
        {
            DataTable tableData = new DataTable();
            using (OleDbConnection conn = new OleDbConnection(string.Format(Settings.GetSetting("MDBConnstring"), _filePath)))
            {
                try
                {
                    conn.Open();
                    // The restriction array is catalog, schema, table and column; only the table
                    // name is restricted.
                    tableData = conn.GetSchema("Columns", new string[] { null, null, tableName, null });
                }
                catch (Exception)
                {
                    throw;
                }
                finally
                {
                    if (conn.State != ConnectionState.Closed)
                    {
                        conn.Close();
                    }
                }
            }
            return tableData;
        }

        protected override bool WriteSingleObject<U>(U writeData)
        {
            bool retVal = false;
            Type objectType = typeof(U);
            ObjectFieldMappings mappings = GetObjectMapping(objectType);
            if (!mappings.Ignore)
            {
                // The schema is read on its own connection before the write connection is opened.
                var tableSchema = GetTableSchema(mappings.Source);
                using (OleDbConnection conn = new OleDbConnection(string.Format(Settings.GetSetting("MDBConnstring"), _filePath)))
                {
                    try
                    {
                        conn.Open();
                        retVal = WriteSingleObjectInternal(objectType, mappings, tableSchema, conn, writeData);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    finally
                    {
                        if (conn.State != ConnectionState.Closed)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            else
            {
                // An ignored mapping counts as a successful write without touching the file.
                retVal = true;
            }
            return retVal;
        }

        protected override bool WriteMultiObject<U>(IEnumerable<U> writeData)
        {
            bool retVal = true;
            Type objectType = typeof(U);
            ObjectFieldMappings mappings = GetObjectMapping(objectType);
            if (!mappings.Ignore)
            {
                // The schema is fetched once and shared by every record in the batch.
                var tableSchema = GetTableSchema(mappings.Source);
                using (OleDbConnection conn = new OleDbConnection(string.Format(Settings.GetSetting("MDBConnstring"), _filePath)))
                {
                    try
                    {
                        conn.Open();
                        foreach (U singleRecord in writeData)
                        {
                            // Every record is inserted over the one open connection; the result
                            // only reflects the last record, and an empty sequence leaves it
                            // true (nothing to write, as the XML and JSON adapters answer).
                            retVal = WriteSingleObjectInternal(objectType, mappings, tableSchema, conn, singleRecord);
                        }
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    finally
                    {
                        if (conn.State != ConnectionState.Closed)
                        {
                            conn.Close();
                        }
                    }
                }
            }
            else
            {
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Inserts one object into the mapped table over an already open connection that the caller
        /// owns and closes. Fields that are ignored or have an empty Source are left out of the
        /// column list.
        /// </summary>
        protected bool WriteSingleObjectInternal(Type objectType, ObjectFieldMappings mappings, DataTable tableSchema, OleDbConnection conn, object writeData)
        {
            StringBuilder sqlBldr = new StringBuilder();
            StringBuilder sqlFields = new StringBuilder();
            StringBuilder sqlParameters = new StringBuilder();
            using (OleDbCommand cmd = new OleDbCommand())
            {
                string comma = string.Empty;
                sqlBldr.AppendFormat("INSERT INTO [{0}] (", mappings.Source);

                foreach (FieldMapping fieldMapping in mappings.Fields.Where(p => !p.Ignore && p.Source.Length > 0))
                {
                    try
                    {
                        // Finds this column's schema row through a DataTable filter expression on
                        // COLUMN_NAME.
                        DataRow tableData = tableSchema.Select(String.Format("COLUMN_NAME = '{0}'", fieldMapping.Source)).FirstOrDefault();
                        PropertyInfo sourceField = objectType.GetProperty(fieldMapping.Target);

                        sqlFields.AppendFormat("{0}[{1}]", comma, fieldMapping.Source);
                        // OleDb binds parameters by position, so the placeholder and its
                        // Parameters.Add call are produced in the same pass to keep their order
                        // aligned with the column list.
                        sqlParameters.AppendFormat("{0}@{1}", comma, fieldMapping.Target);

                        object value = sourceField.GetValue(writeData, null);
                        if (value == null)
                        {
                            // A null property is written as DBNull when the column allows nulls;
                            // otherwise a type-based value from GetOleNonNullableDefault is
                            // written instead.
                            if ((bool)tableData["IS_NULLABLE"])
                            {
                                value = DBNull.Value;
                            }
                            else
                            {
                                // these should have defaulted when reading the data
                                value = GetOleNonNullableDefault(sourceField.PropertyType);
                            }
                        }
                        // Only string properties are checked against the column's maximum length
                        // from the schema; longer values are cut with Substring before binding.
                        if (sourceField.PropertyType == typeof(string) && (long)tableData["CHARACTER_MAXIMUM_LENGTH"] < value.ToString().Length)
                        {
                            // truncate string
                            value = value.ToString().Substring(0, Convert.ToInt32((long)tableData["CHARACTER_MAXIMUM_LENGTH"]) - 1);
                        }
                        // The parameter's OleDb type comes from the property's declared type, so
                        // an unsupported property type throws here and is wrapped with the field
                        // name.
                        cmd.Parameters.Add(String.Format("@{0}", fieldMapping.Target), GetOleDbType(sourceField.PropertyType)).Value = value;
                        comma = ",";
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Error occurred writing field: " + fieldMapping.Target, ex);
                    }
                }
                sqlBldr.Append(sqlFields.ToString());
                sqlBldr.Append(") VALUES (");
                sqlBldr.Append(sqlParameters.ToString());
                sqlBldr.Append(")");

                cmd.CommandType = CommandType.Text;
                cmd.CommandText = sqlBldr.ToString();
                cmd.Connection = conn;
                // Runs a single INSERT for this object; any provider error propagates to the
                // caller.
                cmd.ExecuteNonQuery();
            }
            // always returns true
            return true;
        }

        /// <summary>
        /// Maps a CLR property type to the OleDb parameter type. Nullable&lt;T&gt; is unwrapped
        /// recursively, so int? maps to Integer, and any type not listed throws.
        /// </summary>
        private OleDbType GetOleDbType(Type sysType)
        {
            if (sysType == typeof(string))
            {
                return OleDbType.VarChar;
            }
            if (sysType == typeof(int))
            {
                return OleDbType.Integer;
            }
            if (sysType == typeof(long))
            {
                return OleDbType.BigInt;
            }
            if (sysType == typeof(bool))
            {
                return OleDbType.Boolean;
            }
            if (sysType == typeof(DateTime))
            {
                return OleDbType.Date;
            }
            if (sysType == typeof(TimeSpan))
            {
                return OleDbType.DBTime;
            }
            if (sysType == typeof(char))
            {
                return OleDbType.Char;
            }
            if (sysType == typeof(decimal))
            {
                return OleDbType.Decimal;
            }
            if (sysType == typeof(double))
            {
                return OleDbType.Double;
            }
            if (sysType == typeof(float))
            {
                return OleDbType.Single;
            }
            if (sysType == typeof(byte[]))
            {
                return OleDbType.Binary;
            }
            if (sysType == typeof(Guid))
            {
                return OleDbType.Guid;
            }
            if (sysType.IsGenericType && (sysType.GetGenericTypeDefinition() == typeof(Nullable<>)))
            {
                return GetOleDbType(Nullable.GetUnderlyingType(sysType));
            }
            throw new Exception(String.Format("Unsupported system type when finding OleDBType: {0}", sysType.ToString()));
        }
        /// <summary>
        /// Picks the value written for a null property going into a column that disallows nulls,
        /// switching on the OleDb type that the property maps to; an OleDb type with no case here
        /// reaches the throwing default.
        /// </summary>
        private object GetOleNonNullableDefault(Type sysType)
        {
            switch (GetOleDbType(sysType))
            {
                case OleDbType.VarChar:
                    return "";
                case OleDbType.Integer:
                    return new Random().Next(1, int.MaxValue);
                case OleDbType.BigInt:
                    return new Random().Next(1, int.MaxValue);
                case OleDbType.Boolean:
                    return false;
                case OleDbType.Date:
                    return new DateTime(1900, 1, 1);
                case OleDbType.Char:
                    return new Char();
                case OleDbType.Decimal:
                    return new Random().Next(1, int.MaxValue);
                case OleDbType.Double:
                    return new Random().Next(1, int.MaxValue);
                case OleDbType.Single:
                    return new Random().Next(1, int.MaxValue);
                case OleDbType.Binary:
                    return Encoding.Default.GetBytes(new char[1]);
                case OleDbType.Guid:
                    return Guid.NewGuid();
                default:
                    throw new Exception("Unsupported system type when finding OleDBType");
            }
        }

        /// <summary>
        /// Writes the file to the upload directory
        /// note that MDB does not update like this. It's always new
        /// so this function will be ignored.
        /// </summary>
        public override bool UpdateSource()
        {
            // Reports success without doing anything, because each insert above has already been
            // written to the database file.
            return true;
        }
    }
}
