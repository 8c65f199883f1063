namespace SelteRia.Messaging
{
    /// <summary>
    /// Contains information regarding the state of a message's transmission.
    /// </summary>
    public class MessageTransmissionStatus
    {
        #region API Data
        /// <summary>
        /// Number of remaining transmissions still pending sending, these transmissions may or may not fail but the end result is still pending.
        /// </summary>
        public int PendingTransmissions { get; set; } = 0;
        #endregion API Data
    }
}
