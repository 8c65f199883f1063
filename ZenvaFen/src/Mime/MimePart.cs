/*
 * Parses one MIME part's text into its Content-Disposition name, a header dictionary and a body.
 * Each is found by a regex whose <boundary> placeholder is replaced with the escaped boundary line
 * of the enclosing message. A missing name or body gives an empty string, and Headers returns a
 * read-only view over the stored dictionary.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZenvaFen.Mime
{
    public class MimePart
    {
        private string __partName;
        private Dictionary<string, string> __headers;
        private string __content;

        /// <summary>
        /// For a line such as Content-Disposition: form-data; name="Email", the name group captures
        /// Email.
        /// </summary>
        private static string __nameSearch = "Content-Disposition:\\s{0,1}.*;\\s{0,1}name=\"(?<name>[^\"]*)\"";
        /// <summary>
        /// Each header name runs from a line start to the colon. Its value runs lazily until the
        /// next line that starts with a header-like word and a colon, or until a blank line, so
        /// folded continuation lines stay in the value.
        /// </summary>
        private static string __headerSearch = "(?:(?<name>^.*?):(?<value>[\\s\\S]*?))(?!\\r?\\n\\r?\\n$|\\r?\\n\\r?\\n<boundary>)(?=^[\\w\\-]*\\:|(?:\\r?\\n){2})";
        /// <summary>
        /// The body starts after a blank line, continues over single line breaks, and must end just
        /// before a boundary line or the end of the text.
        /// </summary>
        private static string __bodySearch = "(?<=\\r?\\n\\r?\\n)(?<body>[^\\r\\n]*(?:\\r?\\n(?!\\r?\\n)[^\\r\\n]*)*)(?=[\\r?\\n]{1,}<boundary>|[\\r?\\n]{1,}<boundary>--|[\\r?\\n]{0,}\\z)";

        /// <summary>
        /// Gets the name of the mime part defined by the Content-Disposition header
        /// </summary>
        public string Name { get { return __partName; } }
        /// <summary>
        /// Gets the headers of the mime-part
        /// </summary>
        public ReadOnlyDictionary<string, string> Headers { get { return new ReadOnlyDictionary<string, string>(__headers); } }
        /// <summary>
        /// Gets the mime parts content
        /// </summary>
        public string Content { get { return __content; } }

        public MimePart(string mimePartData, string boundaryValue)
        {
            //get name of mime part
            Regex nameSearch = new Regex(__nameSearch, RegexOptions.Multiline);
            List<string> groupNames = nameSearch.GetGroupNames().ToList();
            int groupIndex = groupNames.IndexOf(groupNames.First(a => a == "name"));
            Match m = nameSearch.Match(mimePartData);
            if (m.Success) __partName = m.Groups[groupIndex].Value;
            else __partName = "";

            //extract headers to dictionary
            __headers = new Dictionary<string, string>();

            Regex headerSearch = new Regex(__headerSearch.Replace("<boundary>", Regex.Escape(boundaryValue)), RegexOptions.Multiline);
            groupNames = headerSearch.GetGroupNames().ToList();
            int nameGroupIndex = groupNames.IndexOf(groupNames.First(a => a == "name"));
            int valueGroupIndex = groupNames.IndexOf(groupNames.First(a => a == "value"));

            // An exact repeat of a header name is skipped, so the first value wins.
            foreach (Match m2 in headerSearch.Matches(mimePartData))
                if (!__headers.ContainsKey(m2.Groups[nameGroupIndex].Value))
                {
                    string value = m2.Groups[valueGroupIndex].Value;
                    // Trimming removes any captured line break along with surrounding whitespace. For
                    // example, " x\r\n" becomes "x".
                    __headers.Add(m2.Groups[nameGroupIndex].Value.Trim(), value.Trim());
                }

            //get the body content
            Regex contentSearch = new Regex(__bodySearch.Replace("<boundary>", Regex.Escape(boundaryValue)), RegexOptions.Multiline);
            groupNames = contentSearch.GetGroupNames().ToList();
            int bodyGroupIndex = groupNames.IndexOf(groupNames.First(a => a == "body"));
            Match m3 = contentSearch.Match(mimePartData);
            if (m3.Success) __content = m3.Groups[bodyGroupIndex].Value;
            else __content = "";
        }
    }
}
