namespace SelteRia.Messaging
{
    /// <summary>
    /// Combines the pending count, the message, and one recipient, so a single object answers a
    /// recipient's delivery query.
    /// </summary>
    public class MessageTransmissionDetails
    {
        #region API Data
        /// <summary>
        /// Message transmission status
        /// </summary>
        public MessageTransmissionStatus Status { get; set; }

        /// <summary>
        /// Message details
        /// </summary>
        public Message Message { get; set; }

        /// <summary>
        /// Message recipient reference, does not include message bodies.
        /// </summary>
        public MessageRecipient Recipient { get; set; }
        #endregion API Data
    }
}
