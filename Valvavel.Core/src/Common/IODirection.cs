namespace Valvavel.Core.Common
{
    /// <summary>
    /// Defines enumeration used to determine I/O directions (in and out);
    /// </summary>
    /// <example>
    /// 1. Identify whether a device is able to send only, receive only or send and receive.
    /// 2. Define the direction of messages.
    /// </example>
    public enum IODirection
    {
        /// <summary>
        /// Identifies that a device is able to receive messages or the message is an incoming message.
        /// </summary>
        Read,

        /// <summary>
        /// Identifies that a device is able to send messages or the message is an outgoing message.
        /// </summary>
        Write
    }
}
