namespace Valvavel.InstallationService.Client
{
    using System;

    /// <summary>
    /// contains NotificationConnectionLost event args
    /// </summary>
    public class NotificationConnectionLostEventArgs : EventArgs
    {
    }
}
