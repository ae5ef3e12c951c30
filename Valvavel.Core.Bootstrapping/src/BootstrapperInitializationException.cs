/*
 * Defines the exception that Bootstrapper throws when an initialization step (search path,
 * environment or kernels) is run a second time.
 */
using System;
using System.Runtime.Serialization;

namespace Valvavel.Core.Bootstrapping
{
    [Serializable]
    public class BootstrapperInitializationException : Exception
    {
        public BootstrapperInitializationException()
        {
        }

        public BootstrapperInitializationException(string messageText)
            : base(messageText)
        {
        }

        public BootstrapperInitializationException(string messageText, Exception innerException)
            : base(messageText, innerException)
        {
        }

        /// <summary>
        /// Rebuilds the exception from serialized data, as the Serializable attribute requires.
        /// </summary>
        protected BootstrapperInitializationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
