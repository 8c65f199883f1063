/*
 * Opens an embedded file by mapping a path such as css/print.css to {assembly
 * name}.Resources.css.print.css, and returns null when no resource has that name.
 */
using System.Reflection;

namespace TordaLio.Resources
{
    public class ResourceLoader
    {
        public Stream?
             Load(
                string fileName)
        {
            var assembly = GetType().Assembly;
            var assemblyName = assembly.GetName().Name;

            return assembly
                .GetManifestResourceStream(
                    $"{assemblyName}.Resources.{fileName.Replace('/', '.')}");
        }
    }
}
