/*
 * Counts a school's messages that have a student distribution, once the requestor's access to that
 * school has been checked.
 */
using SelteRia.Business;
using SelteRia.DBData;
using SelteRia.DBData.Primary;
using WebPush;
using Microsoft.EntityFrameworkCore;
using Org.BouncyCastle.Asn1.X509;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Messaging
{
    public partial class Messaging
    {
        // Мониторинг сообщений - количество сообщений по школе
        public async static Task<int> GetMessageCount(int schoolId, int requestorId)
        {
            // The access check is awaited before any query is built.
            await DataAccessSecurity.CheckSchoolAccess(schoolId, requestorId);

            // The context is disposed only after the awaited count completes.
            using (var DB = new TDSContext(TDSContext.ConnectionType.Messaging, false, true))
            {
                // The join yields one row per matching distribution, so a message with two student
                // distributions counts as 2.
                return await (from a in DB.Messaging_Messages
                              join b in DB.Messaging_Message_Distributions
                              on a.Id equals b.MessageId
                              where a.SchoolID == schoolId && b.Type == (int)MessageDistributionType.Student
                              select a).CountAsync();
            }
        }
    }
}
