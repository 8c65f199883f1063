/*
 * Reads an assembly's embedded resource into a byte array, building the manifest name from the
 * assembly's simple name and the given path; returns null when no resource matches.
 */
using System.IO;
using System.Reflection;

namespace ZenvaFen
{
    public static class Resources
    {
        public static byte[] GetEmbeddedResource(string resourceName, Assembly assembly)
        {
            resourceName = FormatResourceName(assembly, resourceName);
            using (var resource = assembly.GetManifestResourceStream(resourceName))
            {
                if (resource == null) return null;
                var bytes = new byte[16384];
                using (var memoryStream = new MemoryStream())
                {
                    int length;
                    // Copies in 16 KB chunks until Read returns 0 at end of stream.
                    while ((length = resource.Read(bytes, 0, bytes.Length)) > 0)
                        memoryStream.Write(bytes, 0, length);
                    return memoryStream.ToArray();
                }
            }
        }

        private static string FormatResourceName(Assembly assembly, string resourceName)
        {
            // For example, assembly "App" and "img/my file.png" give "App.img.my_file.png".
            return assembly.GetName().Name + "." + resourceName.Replace(" ", "_").Replace("\\", ".").Replace("/", ".");
        }
    }
}
