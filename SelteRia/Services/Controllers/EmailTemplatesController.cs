/*
 * Sends generic template e-mails and manages the school's message templates through the Messaging
 * and Emailing classes, with the school and client system taken from the session. Add and update
 * both write first and then read back. The reply therefore shows the templates as stored, not as
 * the body sent them.
 */
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json.Linq;
using SelteRia.Messaging;
using MessagingData = SelteRia.Messaging.Messaging;

namespace SelteRia.Services
{
    public class EmailTemplatesController : ServiceController
    {
        /// <summary>The details in the generic template, sent as e-mail by the session's user.</summary>
        public Task Generic([FromBody] JObject body) => SendGeneric(body.Arg<JObject>("genericMessageDetails"));

        /// <summary>
        /// A missing "recipients" becomes an empty array, while "attachments" is passed as read.
        /// Distribution and custom distribution are null, and the metadata names the session's
        /// user, school and client system.
        /// </summary>
        private Task SendGeneric(JObject details) =>
            Emailing.SendGenericEmailTemplate(details.Arg<string>("subject"), details.Arg<string>("title"), details.Arg<string>("content"), details.Arg<MessageRecipient[]>("recipients") ?? [],
                null, details.Arg<MessageAttachment[]>("attachments"), null, new MessageMetadata { Sender = RequestorId, SchoolID = SchoolId, ClientSystemID = ClientSystemId });

        public Task<IEnumerable<MessageTemplate>> SystemTemplateList([FromBody] JObject body) => MessagingData.GetSystemMessageTemplates(body.Arg<string>("name"), RequestorId);

        /// <summary>005 adds and answers nothing: the reply is the school's templates of the names added, as stored.</summary>
        public Task<IEnumerable<MessageTemplate>> TemplateAdd([FromBody] JObject body) => TemplateAdd(body.Arg<MessageTemplate[]>("templates"));

        /// <summary>
        /// The reply filters the school's full template list by the names sent. Adding "A" and "B"
        /// to a school that holds "A", "B" and "C" answers A and B; any other stored template
        /// sharing one of those names appears as well.
        /// </summary>
        private Task<IEnumerable<MessageTemplate>> TemplateAdd(MessageTemplate[] templates) =>
            MessagingData.AddMessageTemplates(SchoolId, ClientSystemId, templates, RequestorId)
                .Then(async () => (await TemplateList()).Where(t => templates.Any(a => a.Name == t.Name)));

        public Task TemplateDelete([FromBody] JObject body) => MessagingData.DeleteMessageTemplates(SchoolId, [body.Arg<int>("id")], RequestorId);

        public Task<IEnumerable<MessageTemplate>> TemplateList() => MessagingData.GetMessageTemplates(SchoolId, ClientSystemId, RequestorId);

        /// <summary>005 updates and answers nothing: the reply is the templates updated, as stored.</summary>
        public Task<IEnumerable<MessageTemplate>> TemplateUpdate([FromBody] JObject body) => TemplateUpdate(body.Arg<MessageTemplate[]>("templates"));

        /// <summary>
        /// The continuation passed to Then reads each template back by its ID, one
        /// GetMessageTemplate call per template sent.
        /// </summary>
        private Task<IEnumerable<MessageTemplate>> TemplateUpdate(MessageTemplate[] templates) =>
            MessagingData.UpdateMessageTemplates(SchoolId, templates, RequestorId)
                .Then(() => templates.OneByOne(t => MessagingData.GetMessageTemplate(SchoolId, t.ID, RequestorId)));
    }
}
