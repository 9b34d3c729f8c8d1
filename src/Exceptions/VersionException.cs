using System;

namespace CommonMxCommunication.Exceptions
{
    /// <summary>
    /// A protocol or container version that the library cannot read.
    /// </summary>
    public class VersionException : Exception
    {
        /// <summary>
        /// Detail for the log, such as the supported versions; null when not given.
        /// </summary>
        public string AdditionalMessage { get; }

        public VersionException(string message) : base(message)
        {
        }

        public VersionException(string message, string additionalMessage) : base(message)
        {
            AdditionalMessage = additionalMessage;
        }
    }
}
