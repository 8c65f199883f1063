/*
 * Declares ClassData, an empty public class with no fields or methods.
 */
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Daily;
using ZenvaFen;

namespace SelteRia.Business.DailyOrganiser
{
    public class ClassData
    {
    }
}
