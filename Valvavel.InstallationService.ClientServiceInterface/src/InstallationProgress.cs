using System;

using Valvavel.InstallationService.Common;

namespace Valvavel.InstallationService.ClientServiceInterface
{

  /// <summary>
  /// beinhaltet den zu installierenden Update
  /// Die akutelle aufgelaufene Zeit in Ticks
  /// Wird nach Abschluss eines Workflow-Schrittes als CallbackFunktion gerufen
  /// </summary>
  public struct InstallationProgress
  {

    /// <summary>
    /// Progress is reported as CurrentTicks out of TotalTicks; the fraction done is CurrentTicks
    /// divided by TotalTicks, so 250 of 1000 ticks means a quarter.
    /// </summary>
    public long TotalTicks { get; set; }

    public long CurrentTicks { get; set; }

    public string Action { get; set; }

    /// <summary>
    /// Das Update
    /// </summary>
    public Update Update { get; set; }

  }
}
