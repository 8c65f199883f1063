using System.Collections.Generic;

namespace SelteRia.Messaging
{
    /// <summary>
    /// Groups one message with the users who share its MessageID, so the message body is sent once
    /// rather than per user.
    /// </summary>
    public class MessageThreadDigest
    {
        #region API Data

        /// <summary>
        /// IDs of users that correspond with the MessageID of the following message.
        /// </summary>
        public IEnumerable<int> Users { get; set; }

        /// <summary>
        /// Message pertaining to UserIDs.
        /// </summary>
        public MessageDigest Message { get; set; }

        #endregion API Data
    }
}
