using System.Collections.Generic;
using Newtonsoft.Json;

// Request packages of the TDS services that stand nowhere else, written from their use in BrataZo.Client.
namespace BrataZo.Services
{
    /// <summary>Sent by EmailTemplates.SendGenericEmail.</summary>
    public class GenericMessageDetails
    {
        [JsonProperty("subject", NullValueHandling = NullValueHandling.Ignore)]
        public string Subject { get; set; }

        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; set; }

        [JsonProperty("content", NullValueHandling = NullValueHandling.Ignore)]
        public string Content { get; set; }

        [JsonProperty("recipients", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<MessageRecipient> Recipients { get; set; }

        [JsonProperty("attachments", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<MessageAttachment> Attachments { get; set; }
    }

    /// <summary>A report share with its data, sent by Sharing.Add.</summary>
    public class ReportSharePackage
    {
        [JsonProperty("details", NullValueHandling = NullValueHandling.Ignore)]
        public ReportShare Details { get; set; }

        [JsonProperty("data", NullValueHandling = NullValueHandling.Ignore)]
        public byte[] Data { get; set; }
    }
}
