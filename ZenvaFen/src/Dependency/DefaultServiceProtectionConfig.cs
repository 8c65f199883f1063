/*
 * Turns off file and date protection and allows no full paths. The constructor builds a lowercase
 * allowed sub-path list by running four fixed API paths through Path.Combine with WebRootPath.
 */
using System.Linq;

namespace ZenvaFen.Dependency
{
    public class DefaultServiceProtectionConfig : IServiceProtectionConfig
    {
        #region ProtectFile
        public bool ProtectFile => false;
        #endregion

        public bool ProtectDate => false;
        #region AllowedPaths
        public string[] AllowedPaths => [];
        #endregion

        private static readonly string[] _AllowedSubPaths = 
            [
                "/api/Download",
                "/api/Email",
                "/api/LinkedData",
                "/api/Request",
            ];

        public string[] AllowedSubPaths { get; private set; }

        [Obsolete("Please review path mapping to ensure .net core functionality matched .net framework")]
        public DefaultServiceProtectionConfig(Microsoft.AspNetCore.Hosting.IWebHostEnvironment environment)
        {
            // Each path is combined and lowercased once bare and once with a trailing slash. Union
            // drops repeats, and the two forms always differ, so four sources give eight entries.
            AllowedSubPaths = _AllowedSubPaths.Select(a => Path.Combine(environment.WebRootPath, a).ToLower()).Union(_AllowedSubPaths.Select(a => Path.Combine(environment.WebRootPath, a + "/").ToLower())).ToArray();
        }
    }
}
