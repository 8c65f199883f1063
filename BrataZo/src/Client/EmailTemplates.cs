/*
 * Manages message templates through the template service and sends ad hoc messages. Single ids and
 * names are passed through as they are, while collections are turned into arrays with ToArray
 * before they are sent. Each method uses its own ServicesClient for EmailTemplatesClient inside a
 * using block.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using BrataZo.Services;

namespace BrataZo.Client
{
    public class EmailTemplates
    {
        public static async Task<IEnumerable<MessageTemplate>> TemplateList()
        {
            IEnumerable<MessageTemplate> list;
            using (var client = new ServicesClient<EmailTemplatesClient>())
            {
                list = await client.GetClient().EmailTemplates_TemplateListAsync();
            }

            return list;
        }
        public static async Task<IEnumerable<MessageTemplate>> SystemTemplateList(string name)
        {
            IEnumerable<MessageTemplate> list;
            using (var client = new ServicesClient<EmailTemplatesClient>())
            {
                list = await client.GetClient().EmailTemplates_SystemTemplateListAsync(name);
            }

            return list;
        }
        /// <summary>
        /// ToArray enumerates the templates once before the request; a null argument throws
        /// ArgumentNullException inside the using block, so the client is still disposed.
        /// </summary>
        public static async Task<IEnumerable<MessageTemplate>> TemplateAdd(IEnumerable<MessageTemplate> templates)
        {
            using (var client = new ServicesClient<EmailTemplatesClient>())
            {
                templates = await client.GetClient().EmailTemplates_TemplateAddAsync(templates.ToArray());
            }

            return templates;
        }
        /// <summary>
        /// As in TemplateAdd, the returned collection replaces the parameter and is the service's
        /// version, not the caller's.
        /// </summary>
        public static async Task<IEnumerable<MessageTemplate>> TemplateUpdate(IEnumerable<MessageTemplate> templates)
        {
            using (var client = new ServicesClient<EmailTemplatesClient>())
            {
                templates = await client.GetClient().EmailTemplates_TemplateUpdateAsync(templates.ToArray());
            }

            return templates;
        }
        public static async Task TemplateDelete(int id)
        {
            using (var client = new ServicesClient<EmailTemplatesClient>())
            {
                await client.GetClient().EmailTemplates_TemplateDeleteAsync(id);
            }
        }
        /// <summary>
        /// Packs the arguments into one GenericMessageDetails. Both collections are materialised
        /// with ToArray before the service call, so a null recipients or attachments argument
        /// throws before anything is sent, and an empty one goes out as an empty array.
        /// </summary>
        public static async Task SendGenericEmail(string subject, string title, string content, IEnumerable<MessageRecipient> recipients, IEnumerable<MessageAttachment> attachments)
        {
            using (var client = new ServicesClient<EmailTemplatesClient>())
            {
                await client.GetClient().EmailTemplates_GenericAsync(new GenericMessageDetails()
                {
                    Subject = subject,
                    Title = title,
                    Content = content,
                    Recipients = recipients.ToArray(),
                    Attachments = attachments.ToArray(),
                });
            }
        }
    }
}
