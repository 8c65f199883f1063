/*
 * Reads the embedded report style sheets in array order and returns them as one string, each
 * wrapped in its own style element.
 */
namespace TordaLio.Resources
{
    public class StyleManager
    {
        /// <summary>
        /// angularJSStint.css comes after print.css, so where rules from both match with equal
        /// specificity, the later one wins.
        /// </summary>
        private static readonly string[] styleSheets = new string[]
        {
            "print.css",
            "angularJSStint.css"
        };

        public static string
            GetReportStyles()
        {
            var results = new System.Text.StringBuilder();
            var resourceLoader = new ResourceLoader();

            foreach (var sheet in styleSheets)
            {
                using var stream = resourceLoader.Load(sheet);
                using var reader = new StreamReader(stream);

                results.AppendLine($"<style>{reader.ReadToEnd()}</style>");
            }

            return results.ToString();
        }
    }
}
