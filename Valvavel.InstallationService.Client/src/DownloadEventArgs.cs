namespace Valvavel.InstallationService.Client
{
    using System;

    /// <summary>
    /// Progress of a download started through DownloadFile or DownloadFileAsync.
    /// </summary>
    public class DownloadProgressEventArgs : EventArgs
    {
        public Guid DownloadId { get; set; }
    }

    /// <summary>
    /// End of a download (DownloadComplete or DownloadFailed).
    /// </summary>
    public class DownloadCompleteEventArgs : EventArgs
    {
        public Guid DownloadId { get; set; }
    }

    /// <summary>
    /// A download source asks for credentials.
    /// </summary>
    public class DownloadAuthenticationRequiredEventArgs : EventArgs
    {
        public Guid DownloadId { get; set; }
    }

    /// <summary>
    /// Progress of a bootstrapper download.
    /// </summary>
    public class BootstrapperDownloadProgressEventArgs : EventArgs
    {
        public Guid DownloadId { get; set; }
    }

    /// <summary>
    /// End of a bootstrapper download (BootstrapperDownloadComplete or BootstrapperDownloadFailed).
    /// </summary>
    public class BootstrapperDownloadCompleteEventArgs : EventArgs
    {
        public Guid DownloadId { get; set; }
    }
}
