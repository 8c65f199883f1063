using CsvHelper;
using CsvHelper.Configuration;
using System;
using System.Linq;
using System.Data;
using System.IO;
using OfficeOpenXml;

namespace ZenvaFen.IO;

/// <summary>
/// Turns base64 encoded CSV or spreadsheet uploads into DataTables.
/// </summary>
public class ImportTools
{
    /// <summary>
    /// Imports base64 encoded CSV data in to a data table
    /// </summary>
    /// <param name="base64Data">The base64 encoded CSV data</param>
    /// <param name="options">The import options</param>
    /// <returns></returns>
    public static DataTable CSVToDataTable(string base64Data, ImportOptions options)
    {

        DataTable result = null;
       
        // Construct Config
        CsvConfiguration importConfig = new(System.Globalization.CultureInfo.CurrentCulture)
        {
            HasHeaderRecord = options.FirstRowContainsColumns
        };
        using (var ms = new MemoryStream(Convert.FromBase64String(base64Data)))
        using (var sr = new StreamReader(ms))
        using (var csv = new CsvReader(sr, importConfig))
        {
            result = new DataTable();
            if (options.FirstRowContainsColumns)
                using (var dr = new CsvHelper.CsvDataReader(csv))
                {
                    // With headers, the table's column names come from the CSV header row.
                    result.Load(dr);
                }
            else
                while (csv.Read())
                {
                    // This is the first row
                    if (result.Columns.Count == 0)
                    {
                        int colIndex = 0;
                        // Headerless input takes its column count from the first record; each
                        // column is named "Column 1", "Column 2" and so on.
                        while (csv.TryGetField<string>(colIndex, out var _))
                        {
                            result.Columns.Add($"Column {colIndex + 1}", typeof(string));
                            colIndex++;
                        }
                    }
                    // A later row with more fields than the first gets extra "Column n" columns.
                    while (csv.TryGetField<string>(result.Columns.Count, out var _))
                        result.Columns.Add($"Column {result.Columns.Count + 1}", typeof(string));
                    var newRow = result.NewRow();
                    int fieldIndex = 0;
                    while (csv.TryGetField<string>(fieldIndex, out var field))
                    {
                        newRow[$"Column {fieldIndex + 1}"] = field;
                        fieldIndex++;
                    }
                    result.Rows.Add(newRow);
                }
        }

        return result;
    }
    /// <summary>
    /// Imports data from the indicated excel spreadsheet
    /// </summary>
    /// <param name="base64Data">The base64 encoded spreadsheet to import</param>
    /// <returns></returns>
    public static DataSet XLSToDataSet(string base64Data, ImportOptions options)
    {
        // The stream is not disposed here; the package reads from it while it is open.
        Stream stream = new MemoryStream(Convert.FromBase64String(base64Data));

        var results = new DataSet();

        using(ExcelPackage package = new ExcelPackage(stream))
        {
            try
            {
                if (package.Workbook is not null)
                    foreach (ExcelWorksheet workSheet in package.Workbook.Worksheets)
                        results.Tables.Add(ToDataTable(workSheet, options));
            }
            catch (Exception ex)
            {

                // Any failure while reading the worksheets is rethrown with a user-facing message,
                // and the cause is kept as the inner exception.
                throw new Exception("There was a problem importing the file, please check the formatting of your data", ex);
            }
        }
        return results;
    }
    /// <summary>
    /// Convert Range to DataTable  
    /// </summary>  
    /// <param name="workSheet"></param> 
    /// <param name="options"></param>
    /// <returns>DataTable</returns>  
    public static DataTable ToDataTable(ExcelWorksheet workSheet, ImportOptions options)
    {
        DataTable result = new DataTable();
        result.TableName = workSheet.Name;
        if (workSheet.Dimension?.End?.Column > 0)
        {
            // A column is created for every column in the sheet; an empty header cell gets a
            // default name.
            for (int col = 1; col <= workSheet.Dimension.End.Column; ++col)
            {
                var headerCell = workSheet.Cells[1, col].FirstOrDefault();
                string colName = options.FirstRowContainsColumns ? (headerCell?.Text ?? "") : $"Column {col}";
                result.Columns.Add(colName);
            }
            // With headers, data starts at row 2, because row 1 was used for the column names.
            for (int row = options.FirstRowContainsColumns ? 2 : 1; row <= workSheet.Dimension.End.Row; ++row)
            {
                var rangeOfRow = workSheet.Cells[row, 1, row, workSheet.Dimension.End.Column];
                bool rowHasData = true;
                var rowData = result.NewRow();
                for (int col = 1; col <= result.Columns.Count; ++col)
                {
                    var cell = rangeOfRow[row, col];
                    if (cell.Value != null)
                    {
                        rowData[cell.Start.Column - 1] = cell.Value;  // we must use Start.Column in case the first cell of this row isn't in column A 
                        // Despite its name, rowHasData becomes false as soon as a value is found,
                        // which marks the row as not empty.
                        rowHasData = false;
                    }
                    else
                        rowData[cell.Start.Column - 1] = "";  // Force empty strings to empty values 
                }
                if (!rowHasData)  // ignore entirely empty rows 
                    result.Rows.Add(rowData);
            }
        }
        return result;
    }
}
