namespace ZenvaFen.Dependency
{
    /// <summary>
    /// Marks a plain service class; DependencyRegistrarBase registers each implementation under
    /// its lowercased class name so WebAPIIOProcessor can resolve it by name.
    /// </summary>
    public interface IService
    {
    }
}
