/*
 * Holds one field change: identifiers, the field name, and its start and end values as text.
 */
using System;

namespace SelteRia.Logging
{
    public class LogChange
    {
        public long ID { get; set; }
        public String? DataName { get; set; }
        public String? DataCode { get; set; }
        public String? FieldName { get; set; }
        public String? StartValue { get; set; }
        public String? EndValue { get; set; }
    }
}
