/*
 * Tests the import, compression and time zone helpers through their public calls. CSV text and an
 * XLSX workbook are passed in as Base64 strings and come back as a DataTable or DataSet. Packed
 * bytes must unpack to the original whether given raw, as Base64 text or read as a ZIP entry, and
 * compressed strings must read back unchanged. Time conversion must accept either an IANA or a
 * Windows zone id.
 */
using System.Text;
using OfficeOpenXml;
using ZenvaFen.Compression;
using ZenvaFen.IO;
using ZenvaFen.TimeZones;

namespace ZenvaFen.Tests;

public class DataTests
{
    [Fact]
    public void CsvAndXlsxImportIntoTables()
    {
        // The importer takes Base64 text rather than raw bytes, so the three CSV lines are UTF-8
        // encoded and then wrapped.
        var csv = Convert.ToBase64String(Encoding.UTF8.GetBytes("Code,Name\nMA,Maths\nEN,English\n"));
        // With the header flag set, the first line names the columns, which leaves two data rows.
        var table = ImportTools.CSVToDataTable(csv, new ImportOptions { FirstRowContainsColumns = true });
        Assert.Equal(2, table.Rows.Count);
        Assert.Equal("English", table.Rows[1]["Name"]);

        // Without the flag, every line is data and the columns get generated names, so the header
        // text "Code" is found in row 0 under "Column 1".
        var headerless = ImportTools.CSVToDataTable(csv, new ImportOptions { FirstRowContainsColumns = false });
        Assert.Equal(3, headerless.Rows.Count);
        Assert.Equal("Code", headerless.Rows[0]["Column 1"]);
        // A headerless row longer than the first gets a column of its own.
        var ragged = ImportTools.CSVToDataTable(Convert.ToBase64String(Encoding.UTF8.GetBytes("MA,Maths\nEN,English,B12\n")), new ImportOptions { FirstRowContainsColumns = false });
        // Row 0 had two fields and row 1 has three, so the third value is read from "Column 3".
        Assert.Equal("B12", ragged.Rows[1]["Column 3"]);

        // The workbook is built in memory, and the using declaration disposes the package when the
        // test ends.
        using var package = new ExcelPackage();
        var sheet = package.Workbook.Worksheets.Add("Rooms");
        sheet.Cells[1, 1].Value = "Room"; sheet.Cells[1, 2].Value = "Seats";
        sheet.Cells[2, 1].Value = "B12"; sheet.Cells[2, 2].Value = 30;
        // A column with an empty header cell keeps the columns after it in place.
        sheet.Cells[2, 3].Value = "air con"; sheet.Cells[1, 4].Value = "Wing"; sheet.Cells[2, 4].Value = "North";
        // Row 1 holds the headers Room, Seats, a blank cell and Wing, and row 2 holds the values
        // under them.
        var data = ImportTools.XLSToDataSet(Convert.ToBase64String(package.GetAsByteArray()), new ImportOptions { FirstRowContainsColumns = true });
        // A workbook with one sheet must give exactly one table, and Single returns it.
        var rooms = Assert.Single(data.Tables.Cast<System.Data.DataTable>());
        Assert.Equal("B12", rooms.Rows[0]["Room"].ToString());
        // The number 30 is compared as text, so the check holds whatever column type the importer
        // picks.
        Assert.Equal("30", rooms.Rows[0]["Seats"].ToString());
        // Wing sits in column 4, after the blank-header column 3, and still reads North.
        Assert.Equal("North", rooms.Rows[0]["Wing"].ToString());
    }

    [Fact]
    public void CompressionRoundTrips()
    {
        // The 20-character phrase repeated 200 times gives 4000 bytes, which is repetitive enough
        // that compression must shrink it.
        var bytes = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("Period 1 Maths B12; ", 200)));
        var packed = UtilityMethods.CompressByteStream("week.tdf", bytes);
        Assert.True(packed.Length < bytes.Length);
        Assert.Equal(bytes, UtilityMethods.DecompressByteStream("week.tdf", packed));
        // The Base64 text of the packed bytes, given as ASCII bytes, unpacks to the same original.
        Assert.Equal(bytes, UtilityMethods.DecompressEncodedByteStream("week.tdf", Encoding.ASCII.GetBytes(Convert.ToBase64String(packed))));
        // The same packed bytes are expected to open as a ZIP whose "week.tdf" entry holds the
        // original.
        Assert.Equal(bytes, UtilityMethods.DecompressByteStreamByZIP("week.zip", packed)["week.tdf"].ToArray());

        Assert.Equal("Teacher: Ms Ng", "Teacher: Ms Ng".Compress().Decompress());
        // Here an int array goes through the web-string pair, and the generic call rebuilds it
        // with its order 3, 1, 2 kept.
        Assert.Equal(new[] { 3, 1, 2 }, new[] { 3, 1, 2 }.CompressWebString().DecompressWebString<int[]>());
    }

    [Fact]
    public void CompressedTextKeepsCharsAboveLatin1()
    {
        // The Vietnamese and CJK characters fall outside Latin-1 and must survive both string
        // paths.
        Assert.Equal("Mme Nguyễn: 数学 B12", "Mme Nguyễn: 数学 B12".Compress().Decompress());
        Assert.Equal("Mme Nguyễn: 数学 B12", "Mme Nguyễn: 数学 B12".CompressWebString().DecompressWebString());
        // Text compressed one byte per char before still reads back.
        Assert.Equal("Café B12", Encoding.Latin1.GetString(StringCompression.CompressByte(Encoding.Latin1.GetBytes("Café B12"))).Decompress());
    }

    [Fact]
    public void TimesConvertBetweenZonesByIanaOrWindowsName()
    {
        var utc = new DateTime(2026, 1, 15, 0, 0, 0, DateTimeKind.Utc);
        // Midnight UTC in mid-January is 11:00 in Sydney, during summer daylight saving at UTC+11.
        Assert.Equal(new DateTime(2026, 1, 15, 11, 0, 0), TimeZoneManagement.ConvertTime(utc, "Australia/Sydney"));      // daylight saving
        // The Windows id for the same zone must give the same result as the IANA id.
        Assert.Equal(new DateTime(2026, 1, 15, 11, 0, 0), TimeZoneManagement.ConvertTime(utc, "AUS Eastern Standard Time"));
        // Six months later Sydney is on standard time at UTC+10, so the same midnight reads 10:00.
        Assert.Equal(new DateTime(2026, 7, 15, 10, 0, 0), TimeZoneManagement.ConvertTime(utc.AddMonths(6), "Australia/Sydney"));
    }
}
