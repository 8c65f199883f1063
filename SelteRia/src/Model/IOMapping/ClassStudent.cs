/*
 * Both types add no members and inherit everything from Preference unchanged.
 */
namespace SelteRia.Model.IOMapping;

public class ClassStudent : CompletedSubject
{
}

public class CompletedSubject : Preference
{
}
