using System;
using System.Runtime.Serialization;

namespace Valvavel.InstallationService.Common.Utility
{
    /// <summary>
    /// The server folder of a client-server product can't be reached; its type name is sent as the
    /// fault code.
    /// </summary>
    [Serializable]
    public class ServerNotAvailableException : Exception
    {
        public ServerNotAvailableException()
        {
        }

        public ServerNotAvailableException(string message) : base(message)
        {
        }

        protected ServerNotAvailableException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
