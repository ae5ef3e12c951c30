using System;
using Valvavel.InstallationService.Common;

namespace Valvavel.InstallationService.ClientServiceInterface
{

  /// <summary>
  /// beinhaltet den zu installierenden Update
  /// beinhaltet das Installationsergebnis
  /// </summary>
  public struct InstallationResult
  {
    /// <summary>
    /// The update this result belongs to, so a subscribed client can match the result to the
    /// install it started.
    /// </summary>
    public Update Update { get; set; }

    ///<summary>
    ///Argument about installation result
    ///</summary>
    public ActionResult Result { get; set; }

    /// <summary>
    /// Ausnahme
    /// </summary>
    public Exception Error { get; set; }

    /// <summary>
    /// Nullable because an installation can end without the installer returning an exit code.
    /// </summary>
    public int? Exitcode { get; set; } //exitcode of the installer


  }
}
