using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ZenvaFen.Mime
{
    /// <summary>
    /// Wraps a MimeMessage and reads sender, recipient, subject, headers and body from the part
    /// named "Email".
    /// </summary>
    public class MimeEmail
    {
        private MimeMessage __message;
        public ReadOnlyDictionary<string,string> Headers
        {
            get
            {
                //get Email part from MimeMessage
                return GetMimePartHeaders("Email");               
            }
        }
        /// <summary>
        /// get email from part
        /// </summary>
        public string From { get
            {
                return GetMimePartHeaderOrContent("Email", "From");
            } 
        }
        /// <summary>
        /// get recipient from part
        /// </summary>
        public string To
        {
            
            get
            {                
                return GetMimePartHeaderOrContent("Email","To");
            }
        }
        /// <summary>
        /// get subject from part
        /// </summary>
        public string Subject
        {

            get
            {
                return GetMimePartHeaderOrContent("Email", "Subject");
            }
        }
        /// <summary>
        /// get body from part
        /// </summary>
        public string Body { get {
                //get Text/HTML part from MimeMessage
                return DecodePercentEncodedString(this.GetMimePartContent("Email"));
            } }

        public MimeEmail(Stream stream)
        {
            __message = new MimeMessage(stream);
        }

        /// <summary>
        /// Returns null when a multipart message has no part with that name.
        /// </summary>
        private string GetMimePartContent(string name) {

            //if multi-part mime
            if (__message.MultiPart)
            {
                //returns email part
                return __message.Parts.FirstOrDefault(a => a.Name.ToLower() == name.ToLower())?.Content;
            }
            else
            {
                // A single-part message holds exactly one part, so its content is used whatever
                // the name.
                return __message.Parts.FirstOrDefault()?.Content;
            }            
        }
        /// <summary>
        /// gets header or content from part
        /// </summary>
        /// <param name="partName"></param>
        /// <param name="headerName"></param>
        /// <returns></returns>
        private string GetMimePartHeaderOrContent(string partName, string headerName)
        {
            // Looks up the part by name, ignoring case. When no part has that name, the first part
            // is used instead. This covers single-part messages, whose only part usually has an
            // empty name.
            string value = __message.Parts.FirstOrDefault(a => a.Name.ToLower() == partName.ToLower())?.Headers[headerName];

            //if multiPart or not found
            value ??= __message.Parts.FirstOrDefault()?.Headers[headerName];

            return value;
        }
        private ReadOnlyDictionary<string,string> GetMimePartHeaders(string name) 
        {            
            //if multi-part mime
            if (__message.MultiPart)
            {
                //returns email part
                return __message.Parts.FirstOrDefault(a => a.Name.ToLower() == name.ToLower())?.Headers;
            }
            else
            {
                return __message.Parts.FirstOrDefault()?.Headers;
            }         
        }


        /// <summary>
        /// Converts each run of exactly three =XX hex escapes into one UTF-8 character. For
        /// example, "=E2=82=AC" becomes the bytes E2 82 AC, which decode to "€". A lone "=20" does
        /// not match and is left as written.
        /// </summary>
        private string DecodePercentEncodedString(string input)
        {
            // Replace percent-encoded characters with their UTF-8 byte representation
            string decodedString = Regex.Replace(input, @"(?:=([0-9A-Fa-f]{2})){3}", match => {
                // Group 1 repeats three times, so Captures[0..2] are the three hex pairs in order.
                byte[] bytes = new byte[] {
        Convert.ToByte(match.Groups[1].Captures[0].Value, 16),
        Convert.ToByte(match.Groups[1].Captures[1].Value, 16),
        Convert.ToByte(match.Groups[1].Captures[2].Value, 16)
                };
                return Encoding.UTF8.GetString(bytes);
            });

            // Drops the "=" that ends a wrapped line but keeps the line break itself.
            string stringReplace1 = decodedString.Replace(".=", ".");
            stringReplace1 = stringReplace1.Replace("=\n", "\n");
            return stringReplace1;

        }

    }
}
