using SelteRia.DBData.Primary.Model;
using SelteRia.DBData.Primary.Interface;
using SelteRia.Cache;
using SelteRia.Enums;
using SelteRia.DBData.Primary.Business;

namespace SelteRia.Business
{
    public class SOFTDFXData
    {
        /// <summary>
        /// Has no members; constructing it holds no state.
        /// </summary>
        public SOFTDFXData()
        {

        }
    }
}
