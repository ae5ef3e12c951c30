using System;
using System.Collections.Generic;
using System.Globalization;
using Valvavel.Core.Common.Properties;

namespace Valvavel.Core.Common.ResourceUpdate
{
    /// <summary>
    /// A default implementation of the <see cref="IUpdateManager"/>.
    /// </summary>
    public class UpdateManager : IUpdateManager
    {
        #region IUpdateManager Members

        /// <summary>
        /// Ensures that the given version will be updated to the target version.
        /// </summary>
        /// <param name="scriptProvider">The provider to use to retrieve the update scripts.</param>
        /// <param name="currentVersion">The current version to update from.</param>
        /// <param name="targetVersion">The version to update to.</param>
        /// <param name="compatibilitySetting">Defines the update compatibility behaviour in case the source and target version contain or differ by build, revision or major.</param>
        /// <exception cref="System.InvalidOperationException">Current version is higher than target version, there are no updatescripts or none available.</exception>
        /// <exception cref="System.ArgumentNullException">The given <paramref name="scriptProvider"/> is null.</exception>
        public void EnsureVersion(IUpdateProcedureProvider scriptProvider, ResourceVersion currentVersion, ResourceVersion targetVersion, UpdateCompatibilitySetting compatibilitySetting)
        {
            // The single-argument overload allows no progress handler, so the update then runs all
            // procedures without progress events or any chance to cancel.
            if (scriptProvider == null)
            {
                throw new ArgumentNullException("scriptProvider");
            }

            InternalEnsureVersion(scriptProvider, currentVersion, targetVersion, compatibilitySetting, null);
        }

        /// <summary>
        /// Ensures that the current version will be updated to the target version.
        /// </summary>
        /// <param name="scriptProvider">The provider to use to retrieve the update scripts.</param>
        /// <param name="currentVersion">The current version to update from.</param>
        /// <param name="targetVersion">The version to update to.</param>
        /// <param name="compatibilitySetting">Defines the update compatibility behaviour in case the source and target version contain or differ by build, revision or major.</param>
        /// <param name="progressHandler">The delegate to track the progress of the update.</param>
        /// <exception cref="System.InvalidOperationException">Current version is higher than target version and AcceptHigherVersion flag isn't set, or there are no update procedures.</exception>
        /// <exception cref="System.ArgumentNullException">The given <paramref name="scriptProvider"/> is null.</exception>
        /// <exception cref="System.ArgumentNullException">The given <paramref name="progressHandler"/> is null.</exception>
        public void EnsureVersion(IUpdateProcedureProvider scriptProvider, ResourceVersion currentVersion, ResourceVersion targetVersion, UpdateCompatibilitySetting compatibilitySetting, EventHandler<Valvavel.Core.Common.ResourceUpdate.UpdateProgressEventArgs> progressHandler)
        {
            if (scriptProvider == null)
            {
                throw new ArgumentNullException("scriptProvider");
            }

            if (progressHandler == null)
            {
                throw new ArgumentNullException("progressHandler");
            }

            InternalEnsureVersion(scriptProvider, currentVersion, targetVersion, compatibilitySetting, progressHandler);
        }

        /// <summary>
        /// Decides first whether any update is needed at all; only when it is are the procedures
        /// fetched and invoked in the order the provider returns them.
        /// </summary>
        private static void InternalEnsureVersion(IUpdateProcedureProvider scriptProvider, ResourceVersion currentVersion, ResourceVersion targetVersion, UpdateCompatibilitySetting compatibilitySetting, EventHandler<Valvavel.Core.Common.ResourceUpdate.UpdateProgressEventArgs> progressHandler)
        {
            if (compatibilitySetting.IsFlagSet(UpdateCompatibilitySetting.AcceptHigherVersion))
            {
                // With OnlyConsiderMajor, a current major equal to or above the target counts as
                // done, so 3.x against target 2.y returns without updating.
                if (compatibilitySetting.IsFlagSet(UpdateCompatibilitySetting.OnlyConsiderMajor))
                {
                    if (currentVersion.Major >= targetVersion.Major)
                    {
                        // We're already done, since we're either the same version or higher or conform to our compatibility setting
                        return;
                    }
                }
                else
                {
                    // Without OnlyConsiderMajor, the whole version is compared, so 2.1 against 2.5
                    // goes on to the provider.
                    if (currentVersion >= targetVersion)
                    {
                        return; // We're already done, since we're either the same version or higher or conform to our compatibility setting
                    }
                }
            }
            else
            {
                if (compatibilitySetting.IsFlagSet(UpdateCompatibilitySetting.OnlyConsiderMajor))
                {
                    // With AcceptHigherVersion off and OnlyConsiderMajor on, only the major is
                    // compared, so 2.5 against 2.3 is treated as done and a higher major is rejected.
                    if (currentVersion.Major == targetVersion.Major)
                    {
                        return;
                    }

                    if (currentVersion.Major > targetVersion.Major)
                    {
                        throw new InvalidOperationException("Current version higher than target version and AcceptHigherVersion flag not set. Update impossible");
                    }
                }
                else
                {
                    // Only an exact match returns; a lower version, or a higher one with the same
                    // major, goes on to the provider.
                    if (currentVersion == targetVersion)
                    {
                        return; // We're already done	
                    }

                    if (currentVersion.Major > targetVersion.Major)
                    {
                        throw new InvalidOperationException("Current version higher than target version and AcceptHigherVersion flag not set. Update impossible");
                    }
                }
            }

            ICollection<UpdateScriptInfo> updateScriptInfos = scriptProvider.GetUpdateScriptInfos(currentVersion, targetVersion, compatibilitySetting);
            // A null and an empty result are treated alike, since either way no path leads from
            // current to target.
            if (updateScriptInfos == null || updateScriptInfos.Count == 0)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Resources.CannotUpdateFromVersion0ToVersion1NoUpdateScriptsAvailableDescription, currentVersion, targetVersion));
            }

            int total = updateScriptInfos.Count;
            int processCount = 0;

            // Without a handler no progress events are raised and processCount stays at zero.
            bool notifyHandler = progressHandler != null;

            foreach (UpdateScriptInfo updateScriptInfo in updateScriptInfos)
            {
                if (notifyHandler)
                {
                    // Counted before the procedure runs, so the first event reports 1 of total,
                    // and for three procedures the last reports 3 of 3 just before the final one
                    // runs.
                    processCount++;
                    UpdateProgressEventArgs args = new UpdateProgressEventArgs(total, processCount, updateScriptInfo);
                    progressHandler.Invoke(typeof(UpdateManager), args);
                    // Cancellation is checked before the announced procedure runs, so the
                    // procedures before it stay applied and this one and later ones are skipped.
                    if (args.Cancel)
                    {
                        throw new OperationCanceledException(string.Format(CultureInfo.InvariantCulture, Resources.OperationHasBeenCanceledByCallbackHandlerAtScriptFrom0To1Description, updateScriptInfo.SourceVersion, updateScriptInfo.TargetVersion));
                    }
                }

                // Update accordingly
                updateScriptInfo.Method.Invoke();
            }
        }

        #endregion
    }
}
