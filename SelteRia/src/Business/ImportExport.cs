/*
 * Holds import and export helpers that work through OleDb; the export step shown records one
 * file-link row through a command supplied by the caller.
 */
using System;
using System.Data.OleDb;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace SelteRia.Business
{
    public class ImportExport
    {
        /// <summary>
        /// StringEnumConverter makes JSON carry these values by name, so renaming a member changes
        /// the serialized text while reordering members does not.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum FileType
        {
            TDF,
            SOF,
            DOF,
            StudentOptions,
            TimetableDevelopment,
            PreferencesManager
        }

        #region Export

        /// <summary>
        /// The caller owns cmd along with its text, connection and transaction. OleDb binds
        /// parameters by position, not by name, so these five must stay in the order of the
        /// command's placeholders. A fresh GUID is generated for each row.
        /// </summary>
        private static void ExportDOF_AddFileLink(string type, string fileName, DateTime startDate, DateTime endDate, OleDbCommand cmd)
        {
            cmd.Parameters.Clear();
            cmd.Parameters.AddRange(new OleDbParameter[] {
                                    new OleDbParameter("@guid", Guid.NewGuid()),
                                    new OleDbParameter("@typeOf", type),
                                    new OleDbParameter("@fileName", fileName),
                                    new OleDbParameter("@startDate", startDate),
                                    new OleDbParameter("@endDate", endDate),
                            });
            cmd.ExecuteNonQuery();
        }

        #endregion
    }
}
