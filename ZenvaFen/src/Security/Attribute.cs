/*
 * Plain record of a name, a friendly name and a string value.
 */
using System;

namespace ZenvaFen.Security
{
    public class Attribute
    {
        public string Name { get; set; }
        public string FriendlyName { get; set; }
        public string Value { get; set; }
    }
}
