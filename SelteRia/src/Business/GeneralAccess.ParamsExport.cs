/*
 * Builds a one-line CSV header with two quoted column names, ending in a newline.
 */
using System.Text;

namespace SelteRia.Business
{
    public partial class GeneralAccess
    {
        static string GetNParams()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("\"Date No\",\"Day No\"");
            
            // A bare "\n" gives the same line ending on every platform.
            sb.Append("\n");

            return sb.ToString();
        }
    }
}
