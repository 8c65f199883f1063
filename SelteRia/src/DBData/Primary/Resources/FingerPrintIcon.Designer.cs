using System.Resources;

namespace SelteRia.DBData.Primary.Resources
{
    /// <summary>
    /// Strongly typed access to the fallback icons (FingerPrintIcon.resx: cls_g, sd_g, icn_g, fico_g), in the form the resource generator writes. The .resx
    /// itself ships nowhere in this repository.
    /// </summary>
    internal class FingerPrintIcon
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager => resourceMan ??= new ResourceManager("SelteRia.DBData.Primary.Resources.FingerPrintIcon", typeof(FingerPrintIcon).Assembly);
    }
}
