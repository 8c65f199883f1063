/*
 * Turns a System.Text.Json element tree into plain .NET values: objects become ExpandoObjects,
 * arrays become object arrays, and leaves become strings, dates, booleans, ints, doubles or null.
 * FromElement and ToObject call each other to handle nesting.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Text.Json;

namespace ZenvaFen.JSON
{
    public static class Extensions
    {
        /// <summary>
        /// The element must be a JSON object, since EnumerateObject throws for any other kind.
        /// TryAdd keeps the first value when a property name repeats.
        /// </summary>
        public static object ToObject(this JsonElement element)
        {
            var expando = new ExpandoObject();           

            foreach (var jsonProperty in element.EnumerateObject())        
                expando.TryAdd(jsonProperty.Name, jsonProperty.Value.FromElement());

            return expando;
        }


        public static object FromElement(this JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.String:
                    string stringValue = element.GetString();

                    DateTime dateValue;
                    // Any string DateTime.TryParse accepts becomes a date, parsed by the current
                    // culture and labelled UTC without shifting its clock time.
                    if (DateTime.TryParse(stringValue, out dateValue))
                        return DateTime.SpecifyKind(dateValue, DateTimeKind.Utc);

                    return stringValue;
                case JsonValueKind.True:
                case JsonValueKind.False:
                    return element.GetBoolean();
                case JsonValueKind.Null:
                    return null;
                case JsonValueKind.Number:
                    double doubleValue = element.GetDouble();
                    // Whole numbers come back as int, so 3.0 gives 3 and 2.5 stays a double. Whole
                    // values outside int range stay a double.
                    if (doubleValue % 1  == 0 && doubleValue >= int.MinValue && doubleValue <= int.MaxValue)
                        return Convert.ToInt32(doubleValue);

                    return doubleValue;
                case JsonValueKind.Object:
                    return ToObject(element);
                case JsonValueKind.Array:                    
                    List<object> enumerable = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray())
                        enumerable.Add(FromElement(item));

                    return enumerable.ToArray();
                // Undefined is the only kind left here, and it maps to null.
                default:
                    return null;
            }
        }
    }
}
