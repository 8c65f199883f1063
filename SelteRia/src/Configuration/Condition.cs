/*
 * Evaluates one comparison between a left and a right operand for a given source object. Each
 * operand is either a stored value or a field read from the source: a DataRow column or a public
 * property found by reflection. Evaluate resolves both sides first and writes the results back
 * into LeftValue and RightValue, then applies Operator. Because of this write-back, a field-based
 * condition keeps the values from the last source it was evaluated against.
 */
using System;
using System.Linq;
using System.Reflection;

namespace SelteRia.Configuration
{
    using Convert = System.Convert;
    using DataRow = System.Data.DataRow;

    public class Condition : ILogic
    {
        /// <summary>
        /// Leaves Initialised false, so the operator and operands are expected to be assigned
        /// through the properties afterwards.
        /// </summary>
        public Condition()
        {
            Initialised = false;
        }

        /// <summary>
        /// Sets literal operands only. The field names stay null, so Evaluate uses these values
        /// directly (after null normalisation) and never reads them from the source.
        /// </summary>
        public Condition(string @operator, object leftValue, object rightValue)
        {
            Operator = @operator;
            RightValue = rightValue;
            LeftValue = leftValue;

            Initialised = true;
        }

        public string Operator { get; set; }

        public string RightField { get; set; }

        public string LeftField { get; set; }

        public object RightValue { get; set; }

        public object LeftValue { get; set; }

        public bool Initialised { get; set; }

        public bool Evaluate(object fieldSource)
        {
            // A field name, when set, takes precedence over the stored value. Otherwise a null
            // value, or one whose text is "null", is normalised by GetNullValue.
            LeftValue = (LeftField is not null)
                ? ReadFieldValue(LeftField, fieldSource)
                : GetNullValue(fieldSource, LeftValue);
            RightValue = (RightField is not null)
                ? ReadFieldValue(RightField, fieldSource)
                : GetNullValue(fieldSource, RightValue);

            // Matching is an exact, case-sensitive string comparison, so "like" or "Like" falls
            // through to the default branch and throws.
            switch (Operator)
            {
                case "=" or "==":
                    return Equals(LeftValue, RightValue);
                case "!=" or "<>":
                    return !Equals(LeftValue, RightValue);
                case ">":
                    // Relational operators convert both sides to double. This lets the strings
                    // returned for DataRow columns compare numerically, for example "10" > "9" is
                    // true. A null operand converts to 0.
                    return Convert.ToDouble(LeftValue) > Convert.ToDouble(RightValue);
                case ">=":
                    return Convert.ToDouble(LeftValue) >= Convert.ToDouble(RightValue);
                case "<":
                    return Convert.ToDouble(LeftValue) < Convert.ToDouble(RightValue);
                case "<=":
                    return Convert.ToDouble(LeftValue) <= Convert.ToDouble(RightValue);
                case "LIKE":
                    // Every % is removed and the result is an ordinal, case-sensitive substring
                    // test: pattern "%ab%" becomes "ab" and matches "cabd".
                    return LeftValue.ToString().Contains(RightValue.ToString().Replace("%", ""));
                default:
                    throw new Exception($"Unrecognised operator string {Operator}");
            }
        }

        /// <summary>
        /// Resolves a null operand. It looks up a property named LeftField first, then RightField,
        /// on the source's type. If that property is a value type, its default is returned (0 for
        /// int, false for bool); otherwise null. Evaluate calls this only for a side whose own
        /// field is null, so the type in practice comes from the other side's field. Example:
        /// LeftField "Count" of type int and RightValue "null" gives RightValue 0, so "=" compares
        /// Count with 0. A DataRow source exposes no column-named properties, so for it the result
        /// is null.
        /// </summary>
        public object GetNullValue(object fieldSource, object value)
        {
            var type = fieldSource.GetType();
            var propInfo = type.GetProperties();

            if (value == null || value.ToString() == "null")
            {
                PropertyInfo propertyInfo = null;
                if (LeftField is not null && propInfo.Where(p => p.Name.Equals(LeftField)).Any())
                {
                    propertyInfo = propInfo.Where(p => p.Name.Equals(LeftField)).First();
                }
                else if (RightField is not null && propInfo.Where(p => p.Name.Equals(RightField)).Any())
                {
                    propertyInfo = propInfo.Where(p => p.Name.Equals(RightField)).First();
                }

                // If field is a value type then pass back default value instead of null
                if (propertyInfo != null && propertyInfo.PropertyType.IsValueType)
                {
                    return Activator.CreateInstance(propertyInfo.PropertyType);
                }

                return null;
            }
            else
                return value;
        }

        /// <summary>
        /// For a DataRow, a present column is returned as its text, or null for DBNull, so Equals
        /// compares strings. An int 5 and a long 5 both become "5". Any other source is read
        /// through the public property whose name matches exactly, case included. A missing column
        /// or property throws.
        /// </summary>
        public object ReadFieldValue(string fieldName, object fieldSource)
        {
            var type = fieldSource.GetType();
            // This is an exact type match, so a class derived from DataRow takes the reflection
            // path below instead.
            if (type == typeof(DataRow))
            {
                // Messy convert to string due to typecasting issue when comparing int/long
                if (((DataRow) fieldSource).Table.Columns.Contains(fieldName))
                {
                    return ((DataRow) fieldSource).IsNull(fieldName) ? null : (((DataRow) fieldSource)[fieldName]).ToString();
                }

                throw new Exception($"The indicated field {fieldName} was not found in the datasource");
            }

            var propInfo = type.GetProperties();
            var info = propInfo.Where(p => p.Name.Equals(fieldName));
            if (info.Any())
            {
                // Returns the value of the first property with the requested name.
                return info.Take(1).Single().GetValue(fieldSource, null);
            }

            throw new Exception($"The indicated field {fieldName} was not found in the datasource");
        }
    }
}
