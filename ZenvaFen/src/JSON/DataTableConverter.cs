/*
 * Converts between a DataTable and a JSON array of flat objects, one object per row, for
 * System.Text.Json. Read walks the token stream once. The first object's properties create the
 * columns, each typed from the JSON kind of its first value. Every object's values are gathered in
 * order and copied into a new row when the object closes. Write emits each row as an object keyed
 * by column name, choosing the JSON form from the column's CLR type name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ZenvaFen.JSON
{
    public class DataTableConverter : JsonConverter<DataTable>
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(DataTable);
        }

        /// <summary>
        /// Values are collected per object in a list and matched to columns by position, not by
        /// property name, so later objects must list their properties in the same order as the
        /// first one.
        /// </summary>
        public override DataTable? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
        {
            var dtOut = new DataTable();

            // Stays false until the first object ends. While it is false, each value also adds its
            // column; afterwards values only fill rows.
            var first = false;
            var recordFound = false;
            var columnName = string.Empty;
            var columnValues = new List<object>();

            //move to the first bracket
            while (reader.TokenType != JsonTokenType.StartArray)
                if (!reader.Read())
                    break;

            // If the reader ran out before finding a start bracket, this read also fails and an
            // empty table is returned.
            while (reader.Read()) // Read next token from JSON file
            {
                if (!recordFound && reader.TokenType == JsonTokenType.StartObject)
                {
                    recordFound = true;
                    continue;
                }

                // An end of object closes a record: the row is filled column by column from the
                // gathered values, added, and the list is replaced for the next record. For
                // example, {"a":1,"b":"x"} gives an int column a, a string column b and a row of 1
                // and "x".
                if (reader.TokenType == JsonTokenType.EndObject)
                {                                        
                    recordFound = false;
                    first = true;
                    var row = dtOut.NewRow();

                    foreach (DataColumn column in dtOut.Columns)
                        row[column] = columnValues[dtOut.Columns.IndexOf(column)];

                    dtOut.Rows.Add(row);

                    columnValues = new List<object>();
                    continue;
                }

                // The closing bracket of the outer array ends the loop.
                if (reader.TokenType == JsonTokenType.EndArray)
                    break;                

                if (recordFound && reader.TokenType == JsonTokenType.PropertyName)
                {
                    // The name is kept until its value token arrives on a later pass of the loop.
                    columnName = Encoding.UTF8.GetString(reader.ValueSpan);
                }
                else if (recordFound)
                {
                    // Each value branch adds a column only while the first record is read, so a
                    // column's type is fixed by the value it holds in the first object.
                    if (reader.TokenType == JsonTokenType.True || reader.TokenType == JsonTokenType.False)
                    {
                        if (!first)
                            dtOut.Columns.Add(new DataColumn(columnName, typeof(bool)));

                        columnValues.Add(reader.TokenType==JsonTokenType.True);
                    }
                    else if (reader.TokenType == JsonTokenType.String)
                    {
                        if (!first)
                            dtOut.Columns.Add(new DataColumn(columnName, typeof(string)));

                        columnValues.Add(reader.GetString());
                    }
                    else if (reader.TokenType == JsonTokenType.Number)
                    {
                        int intValue;
                        long longValue;
                        decimal decimalValue;
                        double doubleValue;

                        // Number types are tried from narrowest to widest. 7 becomes int;
                        // 3000000000 fails Int32 and becomes long; 2.5 fails both integer reads
                        // and becomes decimal. Double is used only when decimal cannot hold the
                        // value, such as 1e300.
                        if (reader.TryGetInt32(out intValue))
                        {
                            if (!first)
                                dtOut.Columns.Add(new DataColumn(columnName, typeof(int)));

                            columnValues.Add(intValue);                            
                        }
                        else if (reader.TryGetInt64(out longValue))
                        {
                            if (!first)
                                dtOut.Columns.Add(new DataColumn(columnName, typeof(long)));

                            columnValues.Add(longValue);                            
                        }
                        else if (reader.TryGetDecimal(out decimalValue))
                        {
                            if (!first)
                                dtOut.Columns.Add(new DataColumn(columnName, typeof(decimal)));

                            columnValues.Add(decimalValue);                            
                        }
                        else if (reader.TryGetDouble(out doubleValue))
                        {
                            if (!first)
                                dtOut.Columns.Add(new DataColumn(columnName, typeof(double)));

                            columnValues.Add(doubleValue);                            
                        }
                    }
                    else if(reader.TokenType == JsonTokenType.Null)
                    {
                        // A null in the first object gives a string column, since no other type
                        // can be inferred from it.
                        if (!first)
                            dtOut.Columns.Add(new DataColumn(columnName, typeof(string)));

                        columnValues.Add(null);
                    }
                    else {

                        DateTime dateValue;
                        Guid gidValue;

                        if (reader.TryGetDateTime(out dateValue))
                        {
                            if (!first)
                                dtOut.Columns.Add(new DataColumn(columnName, typeof(DateTime)));

                            columnValues.Add(dateValue);                            
                        }
                        else if (reader.TryGetGuid(out gidValue))
                        {
                            if (!first)
                                dtOut.Columns.Add(new DataColumn(columnName, typeof(Guid)));

                            columnValues.Add(gidValue);                            
                        }
                    }
                }
            }

            return dtOut;
        }

        /// <summary>
        /// Rows and columns are written in table order, and a DBNull in a numeric or date column
        /// becomes JSON null.
        /// </summary>
        public override void Write(Utf8JsonWriter writer, DataTable value, JsonSerializerOptions options)
        {
            writer.WriteStartArray();

            //thru data rows
            foreach (DataRow row in value.Rows)
            {
                writer.WriteStartObject();

                //thru data field
                foreach (DataColumn column in value.Columns)
                {
                    // Cases match the short name of the column's CLR type; a type not listed falls
                    // to default and writes no property.
                    switch (column.DataType.Name)
                    {
                        case "String":
                            // A DBNull value is not a string, so the cast gives null and the
                            // writer emits a JSON null.
                            writer.WriteString(column.ColumnName, row[column] as string);
                            break;
                        // All integer widths are widened to long before writing, so Int16 and
                        // Int32 values come out unchanged.
                        case "Int16":
                        case "Int32":
                        case "Int64":
                            if (row.IsNull(column))
                                writer.WriteNull(column.ColumnName);
                            else
                                writer.WriteNumber(column.ColumnName, Convert.ToInt64(row[column]));
                            break;
                        case "Decimal":
                            if (row.IsNull(column))
                                writer.WriteNull(column.ColumnName);
                            else
                                writer.WriteNumber(column.ColumnName, (decimal)row[column]);
                            break;
                        // Single values are widened to double first, so 0.1f is written as
                        // 0.10000000149011612.
                        case "Single":
                        case "Double":
                        case "Float":
                            if (row.IsNull(column))
                                writer.WriteNull(column.ColumnName);
                            else
                                writer.WriteNumber(column.ColumnName, Convert.ToDouble(row[column]));
                            break;
                        // DateTime values are written as strings in the writer's ISO 8601 form.
                        case "DateTime":
                            if (row.IsNull(column))
                                writer.WriteNull(column.ColumnName);
                            else
                                writer.WriteString(column.ColumnName, (DateTime)row[column]);
                            break;
                        default:
                            break;
                    }
                }

                writer.WriteEndObject();
            }

            //wrap up array
            writer.WriteEndArray();        
        }

    }

}
