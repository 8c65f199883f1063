namespace SelteRia.Business {
    public partial class GeneralAccess {
        /// <summary>
        /// Wraps item in double quotes; a null item yields just two quote characters.
        /// </summary>
        private static string AddDoubleQuote(string item) {
            return $"\"{item}\"";
        }
    }
}
