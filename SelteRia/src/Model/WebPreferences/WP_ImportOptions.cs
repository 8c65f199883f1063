/*
 * A data-contract holder for five independent boolean flags; it has no logic, so each flag means
 * only what the code reading it after deserialization makes of it.
 */
using System;
using System.Runtime.Serialization;

namespace SelteRia.Model.WebPreferences
{
    [DataContract]
    public class WP_ImportOptions
    {
        [DataMember]
        public Boolean Students { get; set; }

        [DataMember]
        public Boolean Subjects { get; set; }

        [DataMember]
        public Boolean ImportStudentUnits { get; set; }

        [DataMember]
        public Boolean ImportCompletedSubjects { get; set; }

        [DataMember]
        public Boolean ImportUnitValues { get; set; }
        
    }

}
