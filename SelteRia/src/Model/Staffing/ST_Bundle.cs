/*
 * Serializable container that gathers the faculties, teachers, subjects, classes and constraints
 * of staffing data into one object, each held as a sequence of the model wrapper types.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelteRia.Model.Staffing
{
    [DataContract]
    public class ST_Bundle
    {
        [DataMember]
        public IEnumerable<ST_Faculty> Faculties { get; set; }

        [DataMember]
        public IEnumerable<ST_Teacher> Teachers { get; set; }

        [DataMember]
        public IEnumerable<ST_Subject> Subjects { get; set; }

        [DataMember]
        public IEnumerable<ST_Class> Classes { get; set; }

        [DataMember]
        public IEnumerable<ST_Constraint> Constraints { get; set; }
    }
}
