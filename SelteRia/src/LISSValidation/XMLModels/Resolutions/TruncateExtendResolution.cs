using System;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace SelteRia.LISSValidation.XMLModels.Resolutions
{
    public class TruncateExtendResolution : Resolution
    {
        /// <summary>
        /// The property to change
        /// </summary>
        [XmlAttribute("propertyName")]
        public string PropertyName { get; set; }

        /// <summary>
        /// Used to get and set the min length as the serializer does not like translating types
        /// </summary>
        [XmlAttribute("minLength")]
        public string XMLMinLength { get; set; }

        /// <summary>
        /// The minimum length of the string
        /// </summary>
        public int? MinLength
        {
            get
            {
                // An empty or missing attribute means no lower bound. Text that is not an integer
                // makes int.Parse throw a FormatException every time this is read.
                return !String.IsNullOrEmpty(this.XMLMinLength) ?
                    int.Parse(this.XMLMinLength) :
                    default(int?);
            }
        }

        /// <summary>
        /// Used to get and set the max length as the serializer does not like translating types
        /// </summary>
        [XmlAttribute("maxLength")]
        public string XMLMaxLength { get; set; }

        /// <summary>
        /// The maximum permissible length of the string
        /// </summary>
        public int? MaxLength
        {
            get
            {
                return !String.IsNullOrEmpty(this.XMLMaxLength) ?
                    int.Parse(this.XMLMaxLength) :
                    default(int?);
            }
        }

        /// <summary>
        /// The default character to use for padding
        /// </summary>
        [XmlIgnore(), XmlAttribute("padCharacter")]
        public char PadCharacter { get; set; }

        /// <summary>
        /// Get the field names for the data
        /// </summary>
        protected override string[] FieldNames => null;

        /// <summary>
        /// Set the name of the resolution
        /// </summary>
        protected override string GenerateResolutionName()
        {
            // The wording depends on which bounds are set. If only the maximum is set, the last
            // branch is used.
            return (this.MinLength != null && this.MaxLength != null) ?
                    $"{this.PropertyName} must be between {this.MinLength} and {this.MaxLength} characters long" :
                    (this.MinLength != null) ?
                    $"{this.PropertyName} must be at least {this.MinLength} characters long" :
                    $"{this.PropertyName} must be at most {this.MaxLength} characters long";
        }

        /// <summary>
        /// Perform the operation to truncate / extend the data
        /// </summary>
        protected override T[] TransformMethod<T>(T[] itemsToTransform, T[] allItimes, string data1, string data2)
        {
            var type = typeof(T);
            // GetProperty looks the property up by its exact, case-sensitive public name.
            var property = type.GetProperty(this.PropertyName);

            // Sanity check - property exists
            if (property == null)
            {
                throw new Exception($"Property '{this.PropertyName}' not found on type '{type.FullName}'");
            }

            // Sanity check - property is string
            if (property.PropertyType != typeof(string))
            {
                throw new Exception($"Property '{this.PropertyName}' on type '{type.FullName}' is not a string");
            }

            // Loop through objects
            foreach (var obj in itemsToTransform)
            {
                // A null value counts as an empty string, so under a MinLength it gets padded
                // rather than skipped.
                string value = ((string)property.GetValue(obj)) ?? "";
                // The maximum is checked first, and each branch ends with continue. So an item is
                // either cut or padded, never both.
                if (this.MaxLength != null && value.Length > this.MaxLength.Value)
                {
                    // For example, "Jonathan" with maxLength 4 becomes "Jona".
                    property.SetValue(obj, value.Substring(0, this.MaxLength.Value));
                    continue;
                }

                if (this.MinLength != null && value.Length < this.MinLength.Value)
                {
                    // Padding repeats the last character, so "Ab" with minLength 5 becomes
                    // "Abbbb". An empty value is padded with 'A', so minLength 3 gives "AAA".
                    char paddedChar = (value.Length == 0) ? 'A' : value.Last();
                    value += new string(Enumerable.Repeat(paddedChar, this.MinLength.Value - value.Length).ToArray());
                    property.SetValue(obj, value);
                    continue;
                }
            }

            // Items are changed in place, and the same array is returned.
            return itemsToTransform;
        }
    }
}
