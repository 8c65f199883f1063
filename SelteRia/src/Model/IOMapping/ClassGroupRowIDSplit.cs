/*
 * Parses and builds class-group row IDs of the form "<roll class> <block> (<row>)". The
 * constructor is private, so instances come only from SplitGroupRowID.
 */
namespace SelteRia.Model.IOMapping;

public class ClassGroupRowIDSplit
{
    //int
    public int Row { get; set; }
    //string
    public string Block { get; set; }
    //string
    public string RollClassCode { get; set; }

    private ClassGroupRowIDSplit() { }

    public static ClassGroupRowIDSplit SplitGroupRowID(string classGroupRowID)
    {
        ClassGroupRowIDSplit output = new();
        if (classGroupRowID != null)
        {
            // An empty separator array splits on whitespace, and RemoveEmptyEntries drops empty
            // pieces, so runs of spaces count as one. For example, "7A B2 (3)" gives RollClassCode
            // "7A", Block "B2" and Row 3. Null input or fewer than three tokens leave the strings
            // null and Row 0. Tokens after the third are ignored.
            var splits = classGroupRowID.Split(Array.Empty<char>(), StringSplitOptions.RemoveEmptyEntries);
            if (splits.Length >= 3)
            {
                output.RollClassCode = splits[0];
                output.Block = splits[1];
                // The parentheses are stripped before parsing. A row that still fails to parse
                // becomes 0.
                if (!int.TryParse(splits[2].Replace("(", "").Replace(")", ""), out int row))
                {
                    row = 0;
                }
                output.Row = row;
            }
        }
        return output;
    }

    public static string CombineGroupRowID(ClassGroupRowIDSplit groupRowID)
    {
        return CombineGroupRowID(groupRowID.RollClassCode, groupRowID.Block, groupRowID.Row);
    }

    /// <summary>
    /// This is the inverse of SplitGroupRowID. The round trip holds only when the roll class and
    /// block codes contain no whitespace.
    /// </summary>
    public static string CombineGroupRowID(string rollClassCode, string block, int row)
    {
        return $"{rollClassCode} {block} ({row})";
    }
}
