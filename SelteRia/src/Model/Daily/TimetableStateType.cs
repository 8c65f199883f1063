/*
 * Timetable entry states with explicit values starting at 1, so default(TimetableStateType), which
 * is 0, matches no member.
 */
using System.Security.Cryptography;

namespace SelteRia.Model.Daily
{
    public enum TimetableStateType
    {
        Lesson = 1,
        YardDuty = 2,
        Meeting = 3,
        Unavailable = 4,
        Absence = 5,
        ActAbsence = 6,
        Replacement = 7,
        Cancellation = 8,
        Available = 9
    }
}
