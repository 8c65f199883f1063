/*
 * Implements IIntegrationLogger by passing SIF and LISS error details (consumption id, message,
 * stack and severity) to IntegrationData, each call wrapped in TDSContext.SingleDatabaseContext
 * for the named database.
 */
using System;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using SelteRia.Logging;
using SelteRia.Model;
using ZenvaFen.Dependency;
using SelteRia.DBData.Primary;
using fi = SelteRia.DBData.Primary.Model;
using Microsoft.Extensions.Logging;
using SelteRia.DBData.Primary.Model;

namespace SelteRia.Business
{
    public class IntegrationDataLogger : IIntegrationLogger
    {
        public async Task LogSIFError(string database, int consumptionId, string message, string stack, ErrorSeverity errorSeverity)
        {
            // The database name picks the context, and the inner log call is awaited inside the
            // delegate; both methods pass null as the third argument.
            await TDSContext.SingleDatabaseContext(database, async () =>
            {
                await IntegrationData.LogSIFError(consumptionId, message, stack, errorSeverity);
                return;
            }, null);
        }

        public async Task LogLISSError(string database, int consumptionId, string message, string stack, ErrorSeverity errorSeverity)
        {
            await TDSContext.SingleDatabaseContext(database, async () =>
            {
                await IntegrationData.LogLISSError(consumptionId, message, stack, errorSeverity);
            }, null);
        }
    }
}
