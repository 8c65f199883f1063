/*
 * Two configuration holders sharing school, user and session-length fields; one keeps custom data
 * as object, the other as a reference type T.
 */
namespace ZenvaFen.Dependency
{
    public class DefaultIConfiguration : IConfiguration<object>
    {
        public ISchool School { get; set; }
        public IUser User { get; set; }
        public int SessionLength { get; set; }
        public object CustomData { get; set; }
    }

    public class DefaultITypedConfiguration<T>: IConfiguration<T> where T : class
    {
        public ISchool School { get; set; }
        public IUser User { get; set; }
        public int SessionLength { get; set; }
        public T CustomData { get; set; }
    }
}
