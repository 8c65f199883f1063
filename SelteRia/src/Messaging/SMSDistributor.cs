/*
 * Sends a message by SMS to each recipient not yet marked sent by SMS, using connector credentials
 * and a sender number read from global settings. Distribute builds a plain-text body for each
 * recipient and looks up the mobile number by recipient type. It hands the send result to
 * FinaliseTransmission, which marks the recipient sent on HTTP 200 and marks the whole message
 * sent once no recipient is left unsent. A shared MessageTransmissionStatus counts sends in
 * flight: it is raised before each send and lowered after each result.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelteRia.Business;
using SelteRia.Model;
using ZenvaFen;
using ZenvaFen.ClickSend;
using ZenvaFen.HTML;
using static SelteRia.Messaging.Types;


namespace SelteRia.Messaging
{
    public class SMSDistributor : Distributor
    {
        public SMSDistributor(ILogger logger) : base(logger) { }

        private string GetContextType(RecipientType type)
        {
            return type switch
            {
                RecipientType.User => "User",
                RecipientType.Teacher => "Teacher",
                RecipientType.Student => "Student",
                RecipientType.EmergencyTeacher => "EmergencyTeacher",
                RecipientType.ArchiveStudent => "Student",
                _ => ""
            };
        }

        /// <summary>
        /// Reads the first mobile-type number from the user, teacher or student record, or the
        /// stored mobile for emergency and archive teachers. Archive students get an empty string,
        /// and StudentContact or any other type throws. When a User has no mobile the result is
        /// null, while Teacher and Student fall back to an empty string.
        /// </summary>
        private async Task<string> GetContextPhoneNumber(MessageRecipient recipient)
        {
            switch (recipient.RecipientType)
            {
                case RecipientType.User:
                    User user = await UserData.GetUser(recipient.RecipientID, (int)StandardUser.Bot);
                    return user.Numbers.FirstOrDefault(a => a.Type == NORLAVEX_Number.NumberType.Mobile)?.Number;
                case RecipientType.Teacher:
                    Teacher teacher = await TeacherData.GetTeacher(recipient.RecipientID, (int)StandardUser.Bot);
                    return teacher.Numbers.FirstOrDefault(a => a.Type == NORLAVEX_Number.NumberType.Mobile)?.Number ?? "";
                case RecipientType.Student:
                    Student student = await StudentData.GetStudent(recipient.RecipientID, (int)StandardUser.Bot);
                    return student.Numbers.FirstOrDefault(a => a.Type == NORLAVEX_Number.NumberType.Mobile)?.Number ?? "";
                case RecipientType.EmergencyTeacher:
                    var emergencyTeacher = await Business.DailyOrganiser.EmergencyTeacherData.GetEmergencyTeacher(recipient.RecipientID, (int)StandardUser.Bot);
                    return emergencyTeacher.Mobile;
                case RecipientType.ArchiveStudent:
                    return "";
                case RecipientType.ArchiveTeacher:
                    var archiveTeacher = await Business.TDArchiveData.Teachers_Single(recipient.RecipientID, (int)StandardUser.Bot);
                    return archiveTeacher.Mobile;
                default:
                    throw new Exception("Phone number not found");
            }
        }

        public override async Task Distribute(Message message)
        {
            string accountSID = await Business.SettingsData.GetGlobalSetting("SMSAccountSID");
            string authToken = await Business.SettingsData.GetGlobalSetting("SMSAuthToken");
            string fromNumber = await Business.SettingsData.GetGlobalSetting("SMSNumber");

            // A missing or empty account SID skips sending entirely and leaves every recipient
            // unsent; for null, ?.Length gives null, which compares false.
            if (accountSID?.Length > 0)
            {
                MessageTransmissionStatus status = new MessageTransmissionStatus();

                // Recipients already sent by SMS are skipped, so running Distribute again sends
                // only to those still unsent.
                foreach (MessageRecipient recipient in message.Recipients.Where(a => !a.IsSent(DistributionType.SMS)))
                {
                    status.PendingTransmissions++;

                    // HTML is turned into text first, then per-recipient replacements run, then
                    // SMS field processing, so placeholders are filled in the plain text.
                    string messageBody = Messaging.ProcessEmailFields(await Messaging.ProcessReplacements(Message.TextFromHtml(message.Content), recipient), DistributionType.SMS);

                    // Each send and its callback are awaited before the next recipient, so
                    // transmissions run one at a time and the pending count drops back before the
                    // loop moves on.
                    await DespatchSMSAync(accountSID,
                                        authToken,
                                        fromNumber,
                                        await GetContextPhoneNumber(recipient),
                                        messageBody,
                                        new MessageTransmissionDetails() { Status = status, Message = message, Recipient = recipient }, FinaliseTransmission);
                }
            }
        }

        private async Task DespatchSMSAync(string accountSID, string authToken, string fromNumber, string toNumber, string body, MessageTransmissionDetails state, FinaliseTransmissionDelegate callback)
        {
            ClickSendConnector smsApi = new ClickSendConnector() { Username = accountSID, Password = authToken };

            // An empty sender number is passed as null rather than an empty string, and the send
            // result goes straight to the callback with this recipient's state.
            await callback(await smsApi.SmsSend(new MessageCollection { Messages = new List<ZenvaFen.ClickSend.Message>() { new ZenvaFen.ClickSend.Message() { Source = (string.IsNullOrEmpty(fromNumber) ? null : fromNumber), Body = body, To = toNumber } } }), state);
        }

        private async Task FinaliseTransmission(ClickSendResponse response, MessageTransmissionDetails state)
        {

            // A null response skips all status changes but still lowers the pending count below.
            if (response != null)
            {
                try
                {
                    // On any code other than 200 the recipient stays unsent, so a later Distribute
                    // tries it again.
                    if (response.HttpCode != 200)
                    {
                        _logger.LogError($"Send Error - Recipient ID:{state.Recipient.Id} - {response.ResponseMessage}");
                    }
                    else
                    {
                        // set the recipient to sent
                        await state.Recipient.SetSent(DistributionType.SMS);

                        // Every recipient of the message is re-checked after each success, so the
                        // message is flagged only when the last one is sent.
                        if (state.Message.Recipients.Where(a => !a.IsSent(DistributionType.SMS)).Count() == 0)
                        {
                            await state.Message.SetDistributionSent(DistributionType.SMS);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors while saving sent flags are logged, not rethrown, so the loop carries
                    // on with the next recipient.
                    _logger.LogError(ex, $"Send Error - Recipient ID:{state.Recipient.Id} - {ex.Message}");
                }
            }

            // reduce our count of pending transmissions
            state.Status.PendingTransmissions--;
        }

        delegate Task FinaliseTransmissionDelegate(ClickSendResponse response, MessageTransmissionDetails state);
    }

    /// <summary>
    /// Maps the snake_case fields of a JSON SMS send response onto properties.
    /// </summary>
    public class SMSSendResponse
    {
        [JsonProperty("http_code")]
        public int HttpCode { get; set; }

        [JsonProperty("response_code")]
        public string ResponseCode { get; set; }

        [JsonProperty("response_msg")]
        public string ResponseMessage { get; set; }
    }
}
