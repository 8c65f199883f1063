/*
 * Holds one static lock object, visible within the assembly, and nothing else.
 */
using AutoMapper;
using AutoMapper.QueryableExtensions;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using SelteRia.DBData.Primary;
using SelteRia.DBData.Primary.Model;
using SelteRia.Model.Daily;
using ZenvaFen;
using static Microsoft.EntityFrameworkCore.DbLoggerCategory.Database;

namespace SelteRia.Business.DailyOrganiser
{
    public class DailyOrganiserData
    {
        /// <summary>
        /// Static readonly, so every lock on it serialises on one shared object.
        /// </summary>
        internal static readonly object _lockCalendar = new object();

    }
}
