/*
 * Keeps only the supplied change entries whose original teacher is a positive value.
 */
using System.Collections.Generic;
using System.Linq;
using SelteRia.Model.Daily;
using ZenvaFen;

namespace SelteRia.Business.DailyOrganiser
{
  public partial class TeacherChangesData
  {
    public TeacherChangesData(List<kp<string, int?, TeacherChangeCodeDetails>> codesWithDetails)
    {
      // A null value fails the "is > 0" pattern, so entries without one are dropped as well.
      WithOriginalTeacher = codesWithDetails.Where(x => x.OriginalTeacher is > 0).ToList();

    }
  }
}
