using System;
using System.Net;
using System.Net.Mail;
using SelteRia.Messaging;
using SelteRia.Model.Email;
using ZenvaFen.Settings;

namespace SelteRia.Business
{
    /// <summary>
    /// Provides the low level SMTP email functionality that the basic email functions rely on.
    /// This can be used directly in situations where there is no Outbox Email object to send, but even then it should be carefully considered.
    /// </summary>
    internal class SmtpEmail
    {
        /// <summary>
        /// Both addresses are validated before the message is built, so a bad from or to address
        /// throws InvalidEmailAddressException and no message is returned.
        /// </summary>
        public static MailMessage CompileEmail(string subject, string body, string from, string? friendlyFrom, string to, string? replyTo)
        {
            MailAddress fromAddress = TryGetAddress(from, friendlyFrom, "from");
            MailAddress toAddress = TryGetAddress(to, null, "to");

            MailMessage message = new MailMessage(fromAddress, toAddress);
            message.Subject = subject;

            // The body is attached only as an HTML alternate view, and IsBodyHtml is also set so
            // clients reading the main body treat it as HTML.
            message.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(body, null, "text/html"));
            message.IsBodyHtml = true;

            // A null replyTo adds nothing, but an empty string is still validated and throws.
            if (replyTo != null)
            {
                message.ReplyToList.Add(TryGetAddress(replyTo, null, "replyTo"));
            }

            return message;
        }

        /// <summary>
        /// Every failure, including the exact-match check below, ends up rethrown from the catch
        /// with type in the message, so the outer text wraps the inner one.
        /// </summary>
        public static MailAddress TryGetAddress(string address, string? friendlyName, string type)
        {
            try
            {
                if (string.IsNullOrEmpty(address)) throw new InvalidEmailAddressException("No email address specified");

                // Trimming happens before parsing so surrounding whitespace is accepted, and the
                // exact comparison below is made against the trimmed value.
                address = address.Trim();

                MailAddress mailAddress = friendlyName != null ? new MailAddress(address, friendlyName) : new MailAddress(address);
                //the .net check is way too flexible, the parsed address must match the given one exactly
                if (mailAddress.Address != address) throw new InvalidEmailAddressException("The given " + type + " email address was invalid: " + address);

                return mailAddress;
            }
            catch (Exception ex)
            {
                throw new InvalidEmailAddressException("The given " + type + " email address was invalid: " + ex.Message, ex);
            }
            
        }

        /// <summary>
        /// Uses the provided TDS_EmailServer or the configured settings to get a generic SmtpClient that can be used to send emails
        /// </summary>
        /// <param name="serverSettings">An particular TDS_EmailServer to use, if omitted, will use the default server</param>
        /// <returns></returns>
        public static SmtpClient GetSMTPServerClient(TDS_EmailServer? serverSettings)
        {
            // A null serverSettings reads every value from stored settings; otherwise every value
            // comes from the given server, never a mix.
            string str_svr_addr = serverSettings == null ? Settings.GetSetting("EmailServerAddress", String.Empty) : serverSettings.Address;
            int str_svr_port = serverSettings == null ? Settings.GetSetting("EmailServerPort", 0) : serverSettings.Port;
            bool bool_svr_useAuth = serverSettings == null ? Settings.GetSetting("EmailServerUseCredentials", false) : serverSettings.UseCredentials;
            bool bool_svr_useSSL = serverSettings == null ? Settings.GetSetting("EmailServerUseSSL", false) : serverSettings.UseSSL;
            string str_svr_username = serverSettings == null ? Settings.GetSetting("EmailServerUserName", String.Empty) : serverSettings.UserName;
            string str_svr_password = serverSettings == null ? Settings.GetSetting("EmailServerPassword", String.Empty) : serverSettings.Password;
            
            // An empty address from either source stops here, before any client is created.
            if (str_svr_addr.Length == 0)
            {
                throw new Exception("No email server has been configured, please configure one before attempting to send emails");
            }

            SmtpClient server;
            // The stored port defaults to 0, which still takes this branch; only a negative port
            // falls back to the client's default port.
            if (str_svr_port > -1)
            {
                server = new SmtpClient(str_svr_addr, str_svr_port);
            }
            else
            {
                server = new SmtpClient(str_svr_addr);
            }
                
            server.DeliveryMethod = SmtpDeliveryMethod.Network;

            // Credentials are set only when authentication is on and a user name is given;
            // otherwise the client keeps its default credential settings.
            if (bool_svr_useAuth && str_svr_username.Length > 0)
            {
                server.UseDefaultCredentials = false;
                server.Credentials = new NetworkCredential(str_svr_username, str_svr_password);
            }

            server.EnableSsl = bool_svr_useSSL;

            return server;
        }
    }
}
