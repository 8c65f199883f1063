/*
 * Converts between a DataTable and a JSON array of flat objects, one object per row. Reading
 * builds the column list, and each column's type, from the first object's property names and token
 * types. Every later row is then filled by position from that fixed schema. Writing emits each row
 * as an object keyed by column name, turning DBNull into JSON null and widening integer and
 * floating columns before writing.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Data;

namespace ZenvaFen.JSON;

public class NewtonsoftDatatableConverter : Newtonsoft.Json.Converters.DataTableConverter
{
    /// <summary>
    /// Reads the specified JSON in to a data table
    /// </summary>
    /// <param name="reader"></param>
    /// <param name="objectType"></param>
    /// <param name="existingValue"></param>
    /// <param name="serializer"></param>
    /// <returns></returns>
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        var dt = new DataTable();
        // Becomes true at the end of the first object, after which no more columns are added.
        // Every later object is matched to the columns by position, not by property name.
        bool columnsAdded = false;
        bool inRow = false;
        string columnName = string.Empty;
        // Holds the values of the row being read, in property order, so each index lines up with a
        // DataColumn index.
        List<object> rowValues = new List<object>();

        // Advance straight to the array 
        while (reader.TokenType != JsonToken.StartArray && reader.Read()) { }

        // If no StartArray was found, the loop before this one has already consumed the input, so
        // this loop ends at once and an empty table is returned.
        while (reader.Read())
        {
            // Reading First Property
            if (!inRow && reader.TokenType == JsonToken.StartObject) inRow = true;

            // Set up the row
            else if (reader.TokenType == JsonToken.EndObject)
            {
                inRow = false;
                columnsAdded = true;

                var r = dt.NewRow();

                // Each object must supply at least as many values as there are columns: a shorter
                // one makes the list index throw ArgumentOutOfRangeException, and extra values are
                // dropped.
                foreach (DataColumn column in dt.Columns)
                    r[column] = rowValues[dt.Columns.IndexOf(column)];
                dt.Rows.Add(r);

                rowValues = new List<object>();
            }

            // Read properties
            else
            {
                if (reader.TokenType == JsonToken.EndArray)
                    break;
                if (inRow && reader.TokenType == JsonToken.PropertyName)
                    columnName = reader.Value.ToString();
                else if (inRow)
                {
                    // We encoutered a Boolean field
                    if (reader.TokenType == JsonToken.Boolean)
                    {

                        var value = (bool?)reader.Value;
                        if (!columnsAdded)
                            dt.Columns.Add(new DataColumn(columnName, typeof(bool)));
                        rowValues.Add(value);
                    }
                    // We encountered a Guid, String
                    else if (reader.TokenType == JsonToken.String)
                    {
                        var stringValue = reader.Value?.ToString();
                        // A string that parses as a Guid is stored as one, and in the first object
                        // this also makes its column a Guid column. Column types are never
                        // revisited, so later values are stored against whatever type the first
                        // object chose.
                        if (Guid.TryParse(stringValue, out Guid guidValue))
                        {
                            if (!columnsAdded)
                                dt.Columns.Add(new DataColumn(columnName, typeof(Guid)));
                            rowValues.Add(guidValue);
                        }
                        else
                        {
                            if (!columnsAdded)
                                dt.Columns.Add(new DataColumn(columnName, typeof(string)));
                            rowValues.Add(stringValue);
                        }
                    }
                    // Int32
                    else if (reader.TokenType == JsonToken.Integer)
                    {

                        // JSON integers become Int32, so a value outside that range, such as
                        // 3000000000, makes Convert.ToInt32 throw OverflowException.
                        var value = Convert.ToInt32(reader.Value);
                        if (!columnsAdded)
                            dt.Columns.Add(new DataColumn(columnName, typeof(int)));
                        rowValues.Add(value);
                    }
                    // Decimal
                    else if (reader.TokenType == JsonToken.Float)
                    {

                        var value = Convert.ToDecimal(reader.Value);
                        if (!columnsAdded)
                            dt.Columns.Add(new DataColumn(columnName, typeof(decimal)));
                        rowValues.Add(value);
                    }
                    // DateTime
                    else if (reader.TokenType == JsonToken.Date)
                    {
                        // A DateTimeOffset keeps only its DateTime part, so the offset is
                        // discarded and 10:00+02:00 is stored as 10:00.
                        var value = reader.Value is DateTimeOffset offset ? offset.DateTime : (DateTime)reader.Value;
                        if (!columnsAdded)
                            dt.Columns.Add(new DataColumn(columnName, typeof(DateTime)));
                        rowValues.Add(value);
                    }
                    // Treat as string
                    else if (reader.TokenType == JsonToken.Null)
                    {
                        // A null in the first object types its column as string; in later rows
                        // null is simply added to the row values.
                        if (!columnsAdded)
                            dt.Columns.Add(new DataColumn(columnName, typeof(string)));
                        rowValues.Add(null);
                    }
                }
            }
        }

        return dt;
    }

    /// <summary>
    /// Writes the specified data table out as JSON
    /// </summary>
    /// <param name="writer"></param>
    /// <param name="value"></param>
    /// <param name="serializer"></param>
    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {

        // The output is a single array holding one object per row, with each property named after
        // its column and written in column order.
        writer.WriteStartArray();

        var dt = (DataTable)value;
        foreach (DataRow row in dt.Rows)
        {
            writer.WriteStartObject();
            foreach (DataColumn column in dt.Columns)
            {
                writer.WritePropertyName(column.ColumnName);
                // DBNull cells are written as JSON null before the type switch, so the casts below
                // never receive DBNull.
                if (row.IsNull(column))
                {
                    writer.WriteNull();
                    continue;
                }
                switch (column.DataType.Name)
                {
                    case "Int16":
                    case "Int32":
                    case "Int64":
                        // Int16, Int32 and Int64 columns all go out as Int64. Reading them back
                        // through ReadJson gives an Int32 column, so a value of 5 in an Int64
                        // column returns as Int32 5.
                        writer.WriteValue(Convert.ToInt64(row[column]));
                        break;
                    case "Decimal":
                        writer.WriteValue((decimal)row[column]);
                        break;
                    case "Single":
                    case "Double":
                    case "Float":
                        writer.WriteValue(Convert.ToDouble(row[column]));
                        break;
                    case "DateTime":
                        writer.WriteValue((DateTime)row[column]);
                        break;
                    default:
                        // Other column types, such as Guid, string and bool, are passed to
                        // WriteValue(object) as they are.
                        writer.WriteValue(row[column]);
                        break;
                }
            }
            writer.WriteEndObject();
        }
        writer.WriteEndArray();
    }
}
