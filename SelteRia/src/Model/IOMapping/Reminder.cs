/*
 * Plain record of a dated notice keyed by a GUID.
 */
using System;

namespace SelteRia.Model.IOMapping
{
    public class Reminder
    {
        public Guid MyGuid { get; set; }
        public DateTime DateOf { get; set; }
        public string Notice { get; set; }
    }
}
