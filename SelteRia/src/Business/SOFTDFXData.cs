/*
 * Declares a class holding no state, with only an empty parameterless constructor.
 */
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public class SOFTDFXData
    {
        public SOFTDFXData()
        {

        }
    }
}
