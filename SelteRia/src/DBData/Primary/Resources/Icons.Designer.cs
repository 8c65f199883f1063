using System.Resources;

namespace SelteRia.DBData.Primary.Resources
{
    /// <summary>
    /// Strongly typed access to the product icons (Icons.resx: cls, sd), in the form the resource generator writes. The .resx
    /// itself ships nowhere in this repository.
    /// </summary>
    internal class Icons
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager => resourceMan ??= new ResourceManager("SelteRia.DBData.Primary.Resources.Icons", typeof(Icons).Assembly);
    }
}
