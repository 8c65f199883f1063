/*
 * Reads and writes named settings through the service. There is one typed getter each for string,
 * integer, double, boolean and date values, plus save and remove. Each getter calls its own
 * service operation, so the caller chooses the value's type by choosing the method. Every call
 * opens its own service client and awaits one request inside the using block.
 */
using BrataZo.Services;

namespace BrataZo.Client 
{
    public class Attributes
    {
        public static async Task<string> GetAttributeString(string name)
        {
            string value;

            using (var client = new ServicesClient<AttributesClient>())
            {
                value = await client.GetClient().Attributes_GetSettingStringAsync(name);
            }

            return value;
        }
        public static async Task<int> GetAttributeInteger(string name)
        {

            int value;

            using (var client = new ServicesClient<AttributesClient>())
            {
                value = await client.GetClient().Attributes_GetSettingIntegerAsync(name);
            }

            return value;
        }
        public static async Task<double> GetAttributeDouble(string name)
        {

            double value;

            using (var client = new ServicesClient<AttributesClient>())
            {
                value = await client.GetClient().Attributes_GetSettingDoubleAsync(name);
            }

            return value;
        }
        public static async Task<bool> GetAttributeBoolean(string name)
        {

            bool value;

            using (var client = new ServicesClient<AttributesClient>())
            {
                value = await client.GetClient().Attributes_GetSettingBooleanAsync(name);
            }

            return value;
        }
        public static async Task<DateTime> GetAttributeDate(string name)
        {
            DateTime value;

            using (var client = new ServicesClient<AttributesClient>())
            {
                var offsetValue = await client.GetClient().Attributes_GetSettingDateAsync(name);
                // The DateTime property of the returned offset value keeps the clock time and
                // drops the offset. So 09:00 at +02:00 becomes 09:00 with an unspecified kind, not
                // 07:00 UTC.
                value = offsetValue.DateTime;
            }

            return value;
        }

        /// <summary>
        /// value is typed object and handed to the service as given; nothing here checks that it
        /// suits the named setting.
        /// </summary>
        public static async Task SaveAttribute(string name, object value)
        {
            using (var client = new ServicesClient<AttributesClient>())
            {
                await client.GetClient().Attributes_SaveAttributeAsync(name, value);
            }
        }

        public static async Task RemoveAttribute(string name)
        {
            using (var client = new ServicesClient<AttributesClient>())
            {
                await client.GetClient().Attributes_RemoveSettingAsync(name);
            }
        }
    }
}
