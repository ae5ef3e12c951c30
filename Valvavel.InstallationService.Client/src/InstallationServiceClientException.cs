/*
 * Defines an exception type for client failures and a connection-specific subtype derived from it,
 * so a catch of the base type also receives connection failures. Both types pass each
 * constructor's arguments straight to their base class.
 */
namespace Valvavel.InstallationService.Client
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class InstallServiceClientException : SystemException
    {
        /// <summary>
        /// Exposes the same text as Message; the class stores no separate error string.
        /// </summary>
        public string ErrorMessage { get { return Message; } }
        public InstallServiceClientException()
        {
        }

        public InstallServiceClientException(string message)
            : base(message)
        {
        }

        public InstallServiceClientException(string message, Exception innerEx)
            : base(message, innerEx)
        {
        }

        /// <summary>
        /// Deserialization constructor, which goes with the Serializable attribute so the exception
        /// can be rebuilt from serialized data.
        /// </summary>
        protected InstallServiceClientException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    [Serializable]
    public class InstallServiceClientConnectionException : InstallServiceClientException
    {
        public InstallServiceClientConnectionException()
        {
        }

        public InstallServiceClientConnectionException(string message)
            : base(message)
        {
        }

        public InstallServiceClientConnectionException(string message, Exception innerEx)
            : base(message, innerEx)
        {
        }

        protected InstallServiceClientConnectionException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
