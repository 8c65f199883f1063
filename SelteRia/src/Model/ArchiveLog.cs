/*
 * Holds the name, container and timestamps of one archived item, with no serialization attributes.
 */
using System;

namespace SelteRia.Model
{
    public class ArchiveLog
    {
        public string Name { set; get; }

        public string ContainerName { set; get; }

        public DateTime Created { set; get; }

        public DateTime LastModified { set; get; }

        public DateTime ExpiryDate { set; get; }

        public ArchiveLog()
        {

        }
    }
}
