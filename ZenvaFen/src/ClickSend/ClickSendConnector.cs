/*
 * Sends SMS batches to the ClickSend REST API and models its JSON request and response. SmsSend
 * posts a MessageCollection to the /v3/sms/send path of the configured base URL, with credentials
 * set on the request through SetUser, and returns the parsed ClickSendResponse. Request classes
 * carry names for DataContract, Newtonsoft and System.Text.Json so they serialize with the API's
 * lowercase field names whichever serializer is used; response classes carry DataMember names
 * only.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using ZenvaFen.Communication;

namespace ZenvaFen.ClickSend
{
    public class ClickSendConnector
    {
        /// <summary>
        /// Username and Password must be set before SmsSend; they go unchanged to SetUser on each
        /// new request.
        /// </summary>
        public string Username { get; set; }
        public string Password { get; set; }

        public async Task<ClickSendResponse> SmsSend(MessageCollection messages)
        {
            var request = new HttpRequest();
            request.SetUser(Username, Password);
            // The ClickSendUrl setting overrides the base address, and the path is appended as is,
            // so the setting should hold only scheme and host.
            return await request.Insert<MessageCollection, ClickSendResponse>(Settings.Settings.GetSetting("ClickSendUrl", "https://rest.clicksend.com") + "/v3/sms/send", messages);
        }
    }

    [DataContract]
    public class ClickSendResponse
    {
        /// <summary>
        /// Mirrors the top-level response fields; Data holds the batch totals and the per-message
        /// results.
        /// </summary>
        [DataMember(Name = "http_code")]
        public int HttpCode { get; set; }

        [DataMember(Name = "response_code")]
        public string ResponseCode { get; set; }

        [DataMember(Name = "response_msg")]
        public string ResponseMessage { get; set; }

        [DataMember(Name = "data")]
        public ResponseData Data { get; set; }
    }

    [DataContract]
    public class CurrencyInfo
    {
        [DataMember(Name = "currency_name_short")]
        public string CurrencyNameShort { get; set; }

        [DataMember(Name = "currency_prefix_d")]
        public string CurrencyPrefixD { get; set; }

        [DataMember(Name = "currency_prefix_c")]
        public string CurrencyPrefixC { get; set; }

        [DataMember(Name = "currency_name_long")]
        public string CurrencyNameLong { get; set; }
    }

    [DataContract]
    public class Message
    {
        /// <summary>
        /// Each property carries three name attributes so DataContract, Newtonsoft and
        /// System.Text.Json all emit the same field name.
        /// </summary>
        [DataMember(Name = "source")]
        [Newtonsoft.Json.JsonProperty(PropertyName = "source")]
        [System.Text.Json.Serialization.JsonPropertyName("source")]
        public string Source { get; set; }

        [DataMember(Name = "body")]
        [Newtonsoft.Json.JsonProperty(PropertyName = "body")]
        [System.Text.Json.Serialization.JsonPropertyName("body")]
        public string Body { get; set; }

        [DataMember(Name = "to")]
        [Newtonsoft.Json.JsonProperty(PropertyName = "to")]
        [System.Text.Json.Serialization.JsonPropertyName("to")]
        public string To { get; set; }
    }

    [DataContract]
    public class MessageCollection
    {
        /// <summary>
        /// Messages starts as an empty list so callers can add to it directly without creating one
        /// first.
        /// </summary>
        public MessageCollection()
        {
            Messages = new List<Message>();
        }

        [DataMember(Name = "messages")]
        [Newtonsoft.Json.JsonProperty(PropertyName = "messages")]
        [System.Text.Json.Serialization.JsonPropertyName("messages")]
        public List<Message> Messages { get; set; }
    }

    [DataContract]
    public class MessageResponse : Message
    {
        [DataMember(Name = "direction")]
        public string Direction { get; set; }

        /// <summary>
        /// Date is an integer, not a DateTime, so it holds the number exactly as the API returns
        /// it.
        /// </summary>
        [DataMember(Name = "date")]
        public int? Date { get; set; }

        [DataMember(Name = "schedule")]
        public string Schedule { get; set; }

        [DataMember(Name = "message_id")]
        public string MessageID { get; set; }

        [DataMember(Name = "message_parts")]
        public int? MessageParts { get; set; }

        [DataMember(Name = "message_price")]
        public double? MessagePrice { get; set; }

        [DataMember(Name = "custom_string")]
        public string CustomString { get; set; }

        /// <summary>
        /// Nullable like the other ids here, so an account without a sub-account leaves
        /// SubAccountID null.
        /// </summary>
        [DataMember(Name = "user_id")]
        public int? User_ID { get; set; }

        [DataMember(Name = "subaccount_id")]
        public int? SubAccountID { get; set; }

        [DataMember(Name = "country")]
        public string Country { get; set; }

        [DataMember(Name = "carrier")]
        public string Carrier { get; set; }

        [DataMember(Name = "status")]
        public string Status { get; set; }

        [DataMember(Name = "from")]
        public string From { get; set; }
    }

    [DataContract]
    public class ResponseData
    {
        /// <summary>
        /// Totals for the whole batch; unlike the MessageResponse fields these are not nullable, so
        /// a missing field reads as zero.
        /// </summary>
        [DataMember(Name = "total_price")]
        public double Total_Price { get; set; }

        [DataMember(Name = "total_count")]
        public int Total_Count { get; set; }

        [DataMember(Name = "queued_count")]
        public int Queued_Count { get; set; }

        /// <summary>
        /// One entry per message in the batch, each repeating the sent source, body and recipient
        /// alongside its delivery details.
        /// </summary>
        [DataMember(Name = "messages")]
        public IEnumerable<MessageResponse> Messages { get; set; }

        [DataMember(Name = "currency")]
        public CurrencyInfo Currency { get; set; }
    }
}
