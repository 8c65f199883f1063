/*
 * Carries cancellation options as flags for period, roll class and MRCG scope, plus inclusion of
 * MRCGs and composites, alongside the lesson cancellations they apply to.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelteRia.Model.Daily
{
    [DataContract]
    public class CancellationConfig
    {
        [DataMember] public bool forPeriod { get; set; }
        [DataMember] public bool forRollClass { get; set; }
        [DataMember] public bool forMrcg { get; set; }
        [DataMember] public bool includeMRCGs { get; set; }
        [DataMember] public bool includeComposites { get; set; }
        [DataMember] public IEnumerable<LessonCancellation> Cancellations { get; set; }
    }
}
