/*
 * Adds nothing to UnscheduledDuty and only gives the same fields a separate type.
 */
using SelteRia.Model.Daily;

namespace SelteRia.Model.IOMapping
{
    public class UnscheduledDutyArchive : UnscheduledDuty
    { }
}
