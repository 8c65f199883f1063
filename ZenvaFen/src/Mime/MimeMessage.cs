using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace ZenvaFen.Mime
{
    /// <summary>
    /// Splits raw MIME text into MimePart objects.
    /// </summary>
    public class MimeMessage
    {
        private bool __multiPart;
        private List<MimePart> __parts;

        /// <summary>
        /// \A anchors at the start of the whole text even in Multiline mode. The data is multipart
        /// only if its very first line is a "--" boundary line.
        /// </summary>
        internal static string __boundary = @"\A(?<boundary>--[\d\w\(\)\'\+\.\/\?=:_,-]+)(?=\r?$)";
        internal static string __mimeMultiPart = @"(?<part>[\n\r]{1,2}(?:(?:[\s\S]*?[\n\r]{1,2}))(?:<boundary>))+";


        /// <summary>
        /// Gets if this mime message has multi parts
        /// </summary>
        public bool MultiPart { get { return __multiPart; } }
        /// <summary>
        /// Gets the multi parts this mime message has
        /// </summary>
        public ReadOnlyCollection<MimePart> Parts { get { return new ReadOnlyCollection<MimePart>(__parts); } }
        /// <summary>
        /// takes a mime stream, reads it as text and splits it into its parts
        /// </summary>
        /// <param name="stream">mime</param>
        public MimeMessage(Stream stream)
        {
            //read from mime email steam as text
            string mimeData = new StreamReader(stream).ReadToEnd();
            //regex search; sets boundary if multi part
            Match m = Regex.Match(mimeData, __boundary, RegexOptions.Multiline);
            // The matched boundary line, including its leading "--", is reused below as the
            // separator.
            __multiPart = m.Success;

            // Created before branching, so Parts is never null. It stays empty if the multipart
            // pattern finds nothing.
            __parts = new List<MimePart>();
            if (__multiPart)
            {
                //seperate parts by boundary
                string boundary = m.Groups[0].Value;
                // The boundary is escaped so characters like "." or "+" match literally. Each part
                // is the shortest text from a line break up to the next boundary.
                Regex multiMime = new Regex(__mimeMultiPart.Replace("<boundary>", Regex.Escape(boundary)), RegexOptions.Multiline);
                //get all capture group names
                List<string> groupNames = multiMime.GetGroupNames().ToList();
                //part group index
                int partIndex = groupNames.IndexOf(groupNames.First(a => a == "part"));
                //loop through part captures
                foreach (Match m2 in multiMime.Matches(mimeData))
                {
                    //loop through each capture and add mime part to part collection
                    foreach (Capture x in m2.Groups[partIndex].Captures)
                        __parts.Add(new MimePart(x.Value, boundary));                    
                }
            }
            else
            {
                //only one mime part
                __parts.Add(new MimePart(mimeData, "--xxxxxxxxxxxxxxx"));
            }
        }
    }
}
