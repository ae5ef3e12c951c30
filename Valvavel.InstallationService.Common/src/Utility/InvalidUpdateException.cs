using System;
using System.Runtime.Serialization;

namespace Valvavel.InstallationService.Common.Utility
{
    /// <summary>
    /// An update package is invalid (its update.xml, guid or file name); its type name is sent as
    /// the fault code.
    /// </summary>
    [Serializable]
    public class InvalidUpdateException : Exception
    {
        public InvalidUpdateException()
        {
        }

        public InvalidUpdateException(string message) : base(message)
        {
        }

        protected InvalidUpdateException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
