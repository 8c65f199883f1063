/*
 * Escapes angle-bracket tags in string input; values of any other runtime type pass through
 * unchanged.
 */
using System;
using System.Text.RegularExpressions;

namespace ZenvaFen.Security
{
    public static class DataCleansing
    {
        private static readonly Regex HtmlProcessor = new Regex("(<{1})(?<content>/?[^>]+)(>{1})");

        public static T CleanseClientInputData<T>(T data)
        {
            if (data != null && data.GetType() == typeof(string))
            {
                // Each <...> span becomes &lt;...&gt;, so a<b>c gives a&lt;b&gt;c. A lone < with
                // no later >, or an empty <>, is left as is.
                data = (T)Convert.ChangeType(HtmlProcessor.Replace(data.ToString(), "&lt;${content}&gt;"), typeof(T));
            }

            return data;
        }

        public sealed class AllowHtml : System.Attribute
        {
            public AllowHtml()
            {
            }
        }
    }
}
