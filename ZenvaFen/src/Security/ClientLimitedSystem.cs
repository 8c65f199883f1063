/*
 * Plain record of a client system's name, description and three application paths, with user IDs
 * and times for creation and last edit, and nullable ones for recycling.
 */
using System;
using ZenvaFen.Security;

namespace ZenvaFen.Security
{
    public class ClientLimitedSystem
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ApplicationPath { get; set; }
        public string ApplicationLoginPath { get; set; }
        public string ApplicationResponsePath { get; set; }

        public int CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }

        public int EditedBy { get; set; }
        public DateTime EditedOn { get; set; }

        public int? RecycledBy { get; set; }
        public DateTime? RecycledOn { get; set; }
    }
}
