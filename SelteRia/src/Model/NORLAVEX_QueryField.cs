/*
 * Describes one column available to queries, carrying its display name, source table and field,
 * data type and an SQL fragment, and can be filled from a QueryField record.
 */
using System;


using System.Runtime.Serialization;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Model
{
    [DataContract]
    public class NORLAVEX_QueryField
    {
        [DataMember]
        public int ID { get; protected internal set; }

        [DataMember]
        public string Name { get; set; }


        /// <summary>
        /// Table prefix of the source column
        /// </summary>
        [DataMember]
        public string Table { get; set; }


        /// <summary>
        /// Field name  of the source column
        /// </summary>
        [DataMember]
        public string Field { get; set; }


        [DataMember]
        public QueryFieldType DataType { get; set; }

        /// <summary>
        /// Has no DataMember attribute, so the data contract serializer leaves it out.
        /// </summary>
        public string SQLFragment { get; set; }



        /// <summary>
        /// Newtonsoft.Json writes these values as their names, such as Date, rather than as
        /// numbers.
        /// </summary>
        [DataContract]
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public enum QueryFieldType
        {
            [EnumMember]
            Integer = 0,
            [EnumMember]
            Float = 1,
            [EnumMember]
            Date = 2,
            [EnumMember]
            Varchar = 3,
            [EnumMember]
            Boolean = 4,
        }

        public NORLAVEX_QueryField() { }

        public NORLAVEX_QueryField(QueryField field)
        {
            this.ID = field.ID;
            this.Name = field.Name;
            this.Table = field.Table;
            this.Field = field.Field;
            this.SQLFragment = field.SQLFragment;
            // The stored number maps by value, so 3 becomes Varchar; a number outside 0 to 4 is
            // kept as an unnamed value because an enum cast does not check range.
            this.DataType = (QueryFieldType)field.DataType;
        }

    }
}
