/*
 * Describes a message by id and heading, with bulletin and new-page flags and a file name.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public class Message
    {
        public Guid MyGuid { get; set; }
        public string Heading { get; set; }
        public bool Bulletin { get; set; }
        public bool NewPage { get; set; }
        public string FileName { get; set; }
    }
}
