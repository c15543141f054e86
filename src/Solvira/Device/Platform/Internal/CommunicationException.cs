using System;
using System.Runtime.Serialization;

namespace Solvira.Device.Platform.Internal
{
    /// <summary>
    /// Exception type for communication failures with the platform; it keeps the standard Exception
    /// constructors.
    /// </summary>
    [Serializable]
    internal class CommunicationException : Exception
    {
        public CommunicationException()
        {
        }

        public CommunicationException(string message) : base(message)
        {
        }

        public CommunicationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor used by the runtime to rebuild the exception.
        /// </summary>
        protected CommunicationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
