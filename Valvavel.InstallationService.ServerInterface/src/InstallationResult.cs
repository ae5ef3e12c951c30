/*
 * Value type giving the client an update's installation outcome, together with any exception
 * raised.
 */
using Valvavel.InstallationService.Common;
using System;

namespace Valvavel.InstallationService.ServerInterface
{
    public struct InstallationResult
    {
        public Update       Update { get; set; }
        public ActionResult Result { get; set; }
        public Exception    Error { get; set; }
    }
}
