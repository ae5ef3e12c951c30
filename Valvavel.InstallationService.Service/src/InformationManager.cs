using System;
using System.Collections.Generic;
using System.Linq;
using Valvavel.InstallationService.Common;

namespace Valvavel.InstallationService.Service
{
    /// <summary>
    /// Answers the queries of the clients from the update lists (UpdateController,
    /// PotentialUpdateController), the installed products and the installation history.
    /// </summary>
    internal class InformationManager
    {
        private static readonly Lazy<InformationManager> _instance = new Lazy<InformationManager>(() => new InformationManager());

        internal static InformationManager Instance => _instance.Value;

        internal static Version GetInstalledVersion(string productId)
        {
            return MsiHelper.GetInstalledVersion(ProductCodeMapper.GetMsiUpgradecode(productId));
        }

        internal static Version GetInstalledVersion(Guid setupCode)
        {
            return MsiHelper.GetInstalledVersion(setupCode);
        }

        internal static Version GetInstalledVersionWixBundle(Guid bundleGuid)
        {
            return MsiHelper.GetInstalledVersionWixBundle(bundleGuid);
        }

        /// <summary>
        /// State of an available update: installed once its version (or a later one) is installed;
        /// else from its last history entry; else ready to install.
        /// </summary>
        internal static InstallationState GetInstallationState(Update update)
        {
            var state = new InstallationState { Update = update, Status = UpdateState.ReadyToInstall, ErrorMessage = string.Empty };
            if (MsiHelper.GetInstalledVersion(update.SetupCode) >= update.Version)
            {
                state.Status = UpdateState.Installed;
                return state;
            }

            var last = InstallationManager.Instance.GetHistory().LastOrDefault(item => item.Update != null && item.Update.Equals(update));
            if (!FailingUpdatesRepository.CanInstallUpdate(update))
            {
                state.Status = UpdateState.UnprocessableUpdateDetected;
            }
            else if (last != null)
            {
                switch (last.InstallationResult)
                {
                    case ActionResult.Running:
                        state.Status = InstallationManager.IsInstallationRunning ? UpdateState.Installing : UpdateState.InstallationFailed;
                        break;
                    case ActionResult.Failed:
                    case ActionResult.Canceled:
                        state.Status = UpdateState.InstallationFailed;
                        break;
                    case ActionResult.MajorSkipped:
                    case ActionResult.ProcessRunning:
                    case ActionResult.AdminModeActive:
                    case ActionResult.UpdateNotInstallableByClient:
                        state.Status = UpdateState.Skipped;
                        break;
                    case ActionResult.Unnecessary:
                        state.Status = UpdateState.UnprocessableUpdateDetected;
                        break;
                }
            }
            if (last != null)
            {
                state.ErrorMessage = last.ErrorMessage ?? string.Empty;
            }
            return state;
        }

        /// <summary>
        /// State of the newest available update of a product; Unknown when it has none.
        /// </summary>
        internal static InstallationState GetInstallationState(string productId)
        {
            var update = AvailableUpdates().Where(u => u.ProductId == productId).OrderByDescending(u => u.Version).FirstOrDefault();
            return update == null ? new InstallationState { Status = UpdateState.Unknown } : GetInstallationState(update);
        }

        internal static InstallationState GetInstallationState(Guid updateId)
        {
            var update = AvailableUpdates().FirstOrDefault(u => u.UpdateId == updateId);
            return update == null ? new InstallationState { Status = UpdateState.Unknown } : GetInstallationState(update);
        }

        internal static IList<InstallationState> GetInstallationStates()
        {
            return AvailableUpdates().Select(GetInstallationState).ToList();
        }

        /// <summary>
        /// A product has the update guarantee when an available update of it may be installed
        /// (update right UpdateAllowed).
        /// </summary>
        internal static bool HasUpdateGuarantee(string productId)
        {
            return AvailableUpdates().Any(u => u.ProductId == productId && u.UpdateRight == UpdateRight.UpdateAllowed);
        }

        internal bool HasUpdateGuarantee(Guid setupCode)
        {
            return AvailableUpdates().Any(u => u.SetupCode == setupCode && u.UpdateRight == UpdateRight.UpdateAllowed);
        }

        /// <summary>
        /// A product takes part in the update guarantee model when it is offered as a potential
        /// update.
        /// </summary>
        internal static bool UpdateGuaranteeModel(string productId)
        {
            return PotentialUpdateController.GetAvailablePotentialUpdates().Any(p => p.ProductId == productId);
        }

        internal bool UpdateGuaranteeModel(Guid setupCode)
        {
            return PotentialUpdateController.GetAvailablePotentialUpdates().Any(p => p.SetupCode == setupCode);
        }

        /// <summary>
        /// The end date of the update guarantee is part of the product's licence (fairuse); null
        /// when the product holds no licence.
        /// </summary>
        internal static DateTime? GetEndOfUpdateGuarantee(string productId)
        {
            return GetEndOfUpdateGuarantee(ProductCodeMapper.GetMsiUpgradecode(productId));
        }

        internal static DateTime? GetEndOfUpdateGuarantee(Guid setupCode)
        {
            var fairUse = FairUseHelper.GetFairUse(MsiHelper.GuidToString(MsiHelper.GetMsiProductCode(setupCode)));
            if (fairUse == null)
            {
                PathHelper.NetsetupLogger.Info($"No licence found for {setupCode}: no end of update guarantee");
            }
            return null;
        }

        /// <summary>
        /// History of a product: all of it, the entries of its newest major version (OneMajor) or
        /// of the installed major version (CurrentMajor).
        /// </summary>
        internal static IList<HistoryItem> GetInstallationHistory(string productId, HistoryAmount amount)
        {
            var items = ProductHistory(productId);
            switch (amount)
            {
                case HistoryAmount.OneMajor:
                    var newestMajor = items.Select(i => i.Update.Version.Major).DefaultIfEmpty().Max();
                    return items.Where(i => i.Update.Version.Major == newestMajor).ToList();
                case HistoryAmount.CurrentMajor:
                    var installedMajor = GetInstalledVersion(productId).Major;
                    return items.Where(i => i.Update.Version.Major == installedMajor).ToList();
                default:
                    return items;
            }
        }

        internal IList<HistoryItem> GetInstallationHistory(string productId, Version startVersion)
        {
            return ProductHistory(productId).Where(i => i.Update.Version >= startVersion).ToList();
        }

        private static List<HistoryItem> ProductHistory(string productId)
        {
            return InstallationManager.Instance.GetHistory().Where(i => i.Update != null && i.Update.ProductId == productId).ToList();
        }

        private static IEnumerable<Update> AvailableUpdates()
        {
            return UpdateController.GetAvailableUpdates().Cast<Update>();
        }
    }
}
