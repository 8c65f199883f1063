/*
 * Adds no members, so every member is inherited from CompletedSubject under a distinct type.
 */
namespace SelteRia.Model.IOMapping
{
    public class StudentLessonArchive : CompletedSubject
    {
    }
}
