/*
 * Holds one named, numbered resolution for items of type T: a ResolutionMethod delegate plus
 * optional field names, which become an empty list when none are given.
 */
using System.Collections.Generic;

namespace SelteRia.LISSValidation
{
    public class LISSResolution<T>
    {
        public ResolutionMethod<T> Transform { get; }
        public string Name { get; }
        public int ID { get; }
        public IReadOnlyList<string> FieldNames { get; }

        internal LISSResolution(ResolutionMethod<T> transformMethod, string name, int id, string[]? fieldNames = null)
        {
            Transform = transformMethod;
            Name = name;
            ID = id;
            FieldNames = fieldNames ?? [];
        }
    }
}
