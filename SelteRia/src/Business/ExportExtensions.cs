using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using OfficeOpenXml;

namespace SelteRia.Business
{
    /// <summary>
    /// Export helpers the SystemIO and file exports call: rows (objects or string arrays) to CSV,
    /// tab-separated text and DataTables, zip entries and Excel sheets.
    /// </summary>
    public static class ExportExtensions
    {
        /// <summary>
        /// Adds an entry holding the text (UTF-8) to the archive.
        /// </summary>
        public static void AddToArchive(this ZipArchive archive, string entryName, string content)
        {
            archive.AddToArchive(entryName, Encoding.UTF8.GetBytes(content ?? string.Empty));
        }

        /// <summary>
        /// Adds an entry holding the bytes to the archive.
        /// </summary>
        public static void AddToArchive(this ZipArchive archive, string entryName, byte[] content)
        {
            using Stream stream = archive.CreateEntry(entryName).Open();
            stream.Write(content ?? Array.Empty<byte>(), 0, content?.Length ?? 0);
        }

        /// <summary>
        /// Adds a worksheet named name holding the table, its column names as the first row.
        /// </summary>
        public static ExcelWorksheet AddSheet(this ExcelWorkbook workbook, string name, DataTable table)
        {
            ExcelWorksheet sheet = workbook.Worksheets.Add(name);
            sheet.Cells["A1"].LoadFromDataTable(table, true);
            return sheet;
        }

        /// <summary>
        /// The rows as CSV: a header of property names, then one line per item. Rows that are
        /// string arrays are written as they stand, without a header. quoteAll quotes every field;
        /// otherwise only fields holding a comma, quote or line break are quoted.
        /// </summary>
        public static string ToCSV(this IEnumerable rows, bool quoteAll = false)
        {
            return Join(rows, ",", true, field => quoteAll || field.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0
                ? "\"" + field.Replace("\"", "\"\"") + "\""
                : field);
        }

        /// <summary>
        /// The rows as tab-separated text, one line per item, without a header.
        /// </summary>
        public static string ToTXT(this IEnumerable rows)
        {
            return Join(rows, "\t", false, field => field.Replace('\t', ' '));
        }

        /// <summary>
        /// The rows as a table: one column per property (or array element), named by columnNames
        /// where given, else by the property names.
        /// </summary>
        public static DataTable ToDataTable(this IEnumerable rows, params string[] columnNames)
        {
            List<string[]> values = new List<string[]>();
            string[] header = null;
            foreach (object row in rows)
            {
                header ??= Names(row);
                values.Add(Values(row));
            }
            int count = Math.Max(columnNames?.Length ?? 0, values.Count == 0 ? 0 : values.Max(v => v.Length));
            DataTable table = new DataTable();
            for (int i = 0; i < count; i++)
            {
                string name = columnNames != null && i < columnNames.Length ? columnNames[i]
                    : header != null && i < header.Length ? header[i] : $"Column{i + 1}";
                table.Columns.Add(table.Columns.Contains(name) ? $"{name}{i + 1}" : name);
            }
            foreach (string[] v in values)
                table.Rows.Add(v.Take(count).Cast<object>().ToArray());
            return table;
        }

        private static string Join(IEnumerable rows, string separator, bool header, Func<string, string> field)
        {
            StringBuilder sb = new StringBuilder();
            bool first = true;
            foreach (object row in rows)
            {
                if (first && header && !(row is string[]))
                    sb.AppendLine(string.Join(separator, Names(row).Select(field)));
                first = false;
                sb.AppendLine(string.Join(separator, Values(row).Select(field)));
            }
            return sb.ToString();
        }

        private static PropertyInfo[] Properties(object row)
        {
            return row.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.GetIndexParameters().Length == 0).ToArray();
        }

        private static string[] Names(object row)
        {
            return (row is string[]) ? null : Properties(row).Select(p => p.Name).ToArray();
        }

        private static string[] Values(object row)
        {
            if (row is string[] fields)
                return fields.Select(f => f ?? string.Empty).ToArray();
            return Properties(row).Select(p => Convert.ToString(p.GetValue(row), System.Globalization.CultureInfo.InvariantCulture) ?? string.Empty).ToArray();
        }
    }
}
