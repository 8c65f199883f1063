namespace ZenvaFen.People;

public class Person
{
    /// <summary>
    /// Salutations as plain enum names, with no punctuation.
    /// </summary>
    public enum Title
    {
        Dr, Miss, Mr, Mrs, Ms, Mstr, Mx
    }
}
