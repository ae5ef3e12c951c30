using System;

namespace Valvavel.Core.Common.ResourceUpdate {
    /// <summary>
    /// Flags für die zieleseitige Aktualisierung.
    /// </summary>
    [Flags]
    public enum UpdateCompatibilitySetting {
        /// <summary>
        /// Es wird generell exakt auf die angebene Version aktualisiert.
        /// </summary>
        Exact = 0x00,
        /// <summary>
        /// Gibt an, dass als Zieleversion die erst passende Minor (zweitkleinste Versionsnummer von links)
        /// angenommen und dadurch alle höheren Patches geladen werden. Beispiel: Zieleversion 1.0.5.0 wird angegeben
        /// und 1.0.5.0 ist verfügbar. Dann wird 1.0.5.0 geladen. Falls 1.0.5.0 allerdings nicht verfügbar ist, wird 
        /// auf 1.0.x.y gegangen, wobei x und y der jeweils höchste möglichste Wert ist.
        /// </summary>
        IgnoreMinor = 0x01,
        /// <summary>
        /// Gibt an, dass auf eine größere Version upgedatet werden kann, wenn die angegebene in nicht zur
        /// Verfügung steht. Dabei muss der Major- sowie der Minorwert identisch sein.
        /// </summary>
        AcceptHigherVersion = 0x02
    }
}
