/*
 * A serializable set of four integer page margins (top, left, bottom and right); the empty
 * constructor leaves each at 0 until it is set.
 */
using System.Runtime.Serialization;

namespace ZenvaFen.Printing
{
    [DataContract]
    public class PrintConfigurationMargin
    {
        [DataMember]
        public int Top { get; set; }
        [DataMember]
        public int Left { get; set; }
        [DataMember]
        public int Bottom { get; set; }
        [DataMember]
        public int Right { get; set; }

        public PrintConfigurationMargin()
        {

        }
    }
}
