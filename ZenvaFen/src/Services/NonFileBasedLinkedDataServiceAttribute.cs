/*
 * Marker attribute that carries no data; without AttributeUsage it can be applied to any target.
 */
using System;

namespace ZenvaFen.Services
{
    public class NonFileBasedLinkedDataServiceAttribute : Attribute
    {
        public NonFileBasedLinkedDataServiceAttribute() { }
    }
}
