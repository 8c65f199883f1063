using System;

namespace SelteRia.Model.IOMapping
{
    /// <summary>
    /// A file linked to the organiser. StartDate and EndDate are OLE Automation serial dates.
    /// </summary>
    public class DOFLinkedFile
    {
        public Guid FileId { get; set; }
        public string FileType { get; set; }
        public string FileName { get; set; }
        public double StartDate { get; set; }
        public double EndDate { get; set; }
    }
}
