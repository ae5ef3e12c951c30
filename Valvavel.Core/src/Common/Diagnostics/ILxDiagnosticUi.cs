/*
 * Declares showing a diagnostic UI for an IntPtr parent, with string details and a callback for
 * key lookups.
 */
using System;
using System.Collections.Generic;

namespace Valvavel.Core.Common.Diagnostics
{
    public interface ILxDiagnosticUi
    {
        void ShowDiagnosticUi(IntPtr parent, bool model, Dictionary<string, string> additionalInformation, ILxDiagnosticCallback callback);
    }
}
