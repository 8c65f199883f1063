/*
 * Extends the file record with the start date, comments and a group label of an archived
 * timetable. The base fields come from the archive's linked timetable file, not from the archive
 * row.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model
{
    [DataContract]
    public class TDS_SystemPublishedFileDetails : TDS_SystemFileDetails
    {
        [DataMember] public DateTime StartDate { get; set; }

        [DataMember] public string GroupName { get; set; }

        [DataMember] public string Comments { get; set; }

        public TDS_SystemPublishedFileDetails() { }

        /// <summary>
        /// Goes through the TDFX base constructor, so ID, FileId and FileType describe the linked
        /// timetable file.
        /// </summary>
        public TDS_SystemPublishedFileDetails(Archive_TD archive) : base(archive.TDF, null)
        {
            StartDate = archive.StartDate;
            Comments = archive.Comments;
            if (archive.ArchiveGroup != null)
            {
                if (archive.ArchiveGroup.Campus != null && archive.ArchiveGroup.TermDates != null)
                {
                    // Uses the earliest start and latest end across all term ranges. An empty
                    // Ranges sequence makes `Min` throw `InvalidOperationException`.
                    var start = archive.ArchiveGroup.TermDates.Ranges.Select(a => a.StartDate).Min();
                    var end = archive.ArchiveGroup.TermDates.Ranges.Select(a => a.EndDate).Max();
                    // If the span stays within one calendar year, TermDates.Year is shown.
                    // Otherwise the label shows "start year/end year".
                    if (start.Year == end.Year) GroupName = $"{archive.ArchiveGroup.Campus.Name} - {archive.ArchiveGroup.TermDates.Year}";
                    else GroupName = $"{archive.ArchiveGroup.Campus.Name} - {start.Year}/{end.Year}";
                }
                else
                {
                    GroupName = archive.ArchiveGroup.Name;
                }
            }
            else
            {
                // An empty string rather than null when there is no group.
                GroupName = string.Empty;
            }
        }
    }
}
