// Generated from the operations BrataZo.Client calls; route and wire format: ServiceClientBase.cs.
namespace BrataZo.Services
{
    /// <summary>
    /// Templates are added and updated in batches and deleted one at a time by int id. The batch
    /// methods return the collection that Call yields, not the sequence passed in.
    /// </summary>
    public class EmailTemplatesClient : ServiceClientBase
    {
        public EmailTemplatesClient() : base("EmailTemplates") { }

        /// <summary>
        /// Generic sends its details under the property name genericMessageDetails and gives back
        /// no result.
        /// </summary>
        public Task EmailTemplates_GenericAsync(GenericMessageDetails genericMessageDetails) => Call(new { genericMessageDetails });
        /// <summary>
        /// SystemTemplateList filters by a name string, while TemplateList takes no argument and
        /// passes null.
        /// </summary>
        public Task<ICollection<MessageTemplate>> EmailTemplates_SystemTemplateListAsync(string name) => Call<ICollection<MessageTemplate>>(new { name });
        public Task<ICollection<MessageTemplate>> EmailTemplates_TemplateAddAsync(IEnumerable<MessageTemplate> templates) => Call<ICollection<MessageTemplate>>(new { templates });
        public Task EmailTemplates_TemplateDeleteAsync(int id) => Call(new { id });
        public Task<ICollection<MessageTemplate>> EmailTemplates_TemplateListAsync() => Call<ICollection<MessageTemplate>>(null);
        public Task<ICollection<MessageTemplate>> EmailTemplates_TemplateUpdateAsync(IEnumerable<MessageTemplate> templates) => Call<ICollection<MessageTemplate>>(new { templates });
    }
}
