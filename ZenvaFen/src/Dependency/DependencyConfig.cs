/*
 * Binding shape for the "UnityCore" and "Unity" sections, each entry naming one registration by
 * source, target type and assembly.
 */
namespace ZenvaFen.Dependency
{
    public class DependencyConfig
    {
        public DependencyConfigEntry[] Entries { get; set; }
    }

    public class DependencyConfigEntry
    {
        public string Name { get; set; }
        public string Source { get; set; }
        public string Target { get; set; }
        public string Assembly { get; set; }
    }
}
