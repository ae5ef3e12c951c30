using System;
using System.Runtime.Serialization;

namespace Valvavel.InstallationService.Service
{
    /// <summary>
    /// An installation failed; the message holds the installer's error code and text.
    /// </summary>
    [Serializable]
    public class InstallationServiceException : Exception
    {
        public InstallationServiceException(string message) : base(message)
        {
        }

        protected InstallationServiceException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
