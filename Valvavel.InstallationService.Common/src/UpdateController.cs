/*
 * Registers, lists and flags updates in the updates.xml index files kept by PathHelper. To
 * register an update, CopyUpdateToUpdatesFolder reads the first entry of update.xml in a setup
 * folder and validates it. It then locks the target updates.xml and drops or reuses an older entry
 * of the same setup code. The package is copied into a folder named by the update id, and the
 * index is saved. Listing scans every updates folder and keeps only entries whose package file
 * exists. Index changes are made while an exclusive file stream from PathHelper is held, and every
 * error reaching callers of the copy method is a FaultException.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using Valvavel.InstallationService.Common.Utility;
using NLog;

namespace Valvavel.InstallationService.Common
{
    ///<summary>
    /// This class is responsible for the Update management.
    ///</summary>
    public sealed class UpdateController
    {
        /// <summary>
        /// Class-wide NLog logger for exception details; step messages go to
        /// PathHelper.NetsetupLogger instead.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        // This class contain only static methods. 
        private UpdateController()
        {
        }

        /// <summary>
        /// Builds the updates.xml path inside the folder that PathHelper picks for the company and
        /// for a client-server or local product; the literal equals Constants.UpdatesFileName.
        /// </summary>
        public static string GetUpdatesXml(string companyName, bool isClientServerProduct)
        {
            return Path.Combine(PathHelper.UpdatesFolder(companyName, isClientServerProduct), "updates.xml");
        }

        ///<returns>Collection with all available updates.</returns>
        public static Collection<IUpdate> GetAvailableUpdates()
        {
            // Returns GetAllUpdates' collection, so entries whose package file is missing are not
            // included.
            return GetAllUpdates().Updates;
        }

        ///<summary>
        /// Copy the update file into the updates folder.
        ///</summary>
        ///<param name="updateRight"></param>
        ///<param name="userInteraction"></param>
        ///<param name="setupFolderPath"></param>
        ///<returns>The update id</returns>
        public static Update CopyUpdateToUpdatesFolder(string setupFolderPath, UpdateRight updateRight, UserInteraction userInteraction)
        {
            // A fresh Guid becomes the update id, but the overload below may swap it for the id of
            // an already registered entry with the same setup code and version.
            return CopyUpdateToUpdatesFolder(Guid.NewGuid(), setupFolderPath, updateRight, userInteraction);
        }

        /// <summary>
        /// Set the specified update as installable.
        /// </summary>
        public static void SetClientServerUpdateAsInstallable(Guid updateId)
        {
            // Always targets the default company's client-server index.
            var updatesFile = GetUpdatesXml(Constants.DefaultCompanyName, true);
            // The returned stream is only held, not used, so the lock from
            // GetTemporaryExclusiveFileStream spans the read, change and save.
            using (PathHelper.GetTemporaryExclusiveFileStream(updatesFile))
            {
                PathHelper.NetsetupLogger.Info(string.Format(CultureInfo.CurrentCulture, "set update {0} as installable", updateId));

                var updates = XmlHelper.ReadUpdateXml(updatesFile);

                // Only entries with this id that are not yet installable are picked, so repeating
                // the call changes nothing.
                var updatesToUpdate = updates.Updates.Where(u => u.UpdateId.Equals(updateId) && !u.IsInstallable).ToList();
                foreach (var update in updatesToUpdate)
                {
                    ((Update)update).IsInstallable = true;
                }
                // The file is rewritten only when a flag changed; an unknown id or an already
                // installable update leaves it untouched.
                if (updatesToUpdate.Count > 0)
                {
                    XmlHelper.SaveXml(updates, updatesFile);
                }
            }
        }

        /// <summary>
        /// Copy the update file into the updates folder-
        /// </summary>
        /// <param name="updateId">The update id (used if no update.xml exists)</param>
        /// <param name="updateRight"></param>
        /// <param name="userInteraction"></param>
        /// <param name="setupFolderPath"></param>
        /// <returns>The update id</returns>
        public static Update CopyUpdateToUpdatesFolder(Guid updateId, string setupFolderPath, UpdateRight updateRight, UserInteraction userInteraction)
        {
            // The setup folder must hold update.xml describing the package; only its first entry
            // is used.
            var updateXmlPath = Path.Combine(setupFolderPath, Constants.UpdateFile);

            var updateFile = XmlHelper.ReadUpdateXml(updateXmlPath);
            // An update.xml with no entries is rejected with a fault whose code is the
            // InvalidUpdateException type name.
            if (updateFile.Updates.Count == 0)
            {
                PathHelper.NetsetupLogger.Info(string.Format(CultureInfo.CurrentCulture, "Add update {0} failed, invalid update.xml", updateXmlPath));
                throw new FaultException("Die Aktualisierung ist ungültig - update.xml ungültig", new FaultCode(new InvalidUpdateException().GetType().ToString()));
            }

            // Copies the described update under the given id, right and interaction mode.
            var updateToAdd = new Update(updateFile.Updates.First(), updateId, updateRight, userInteraction);

            // A setup code that MsiHelper.GuidToString turns into null or empty counts as invalid.
            if (string.IsNullOrEmpty(MsiHelper.GuidToString(updateToAdd.SetupCode)))
            {
                PathHelper.NetsetupLogger.Info(string.Format(CultureInfo.CurrentCulture, "Add update {0} failed, invalid guid in update.xml", updateXmlPath));
                throw new FaultException("Die Aktualisierung ist ungültig - ungültige GUID in update.xml", new FaultCode(new InvalidUpdateException().GetType().ToString()));
            }

            // The target index depends on the company and on client-server versus local, so
            // different products are indexed in different folders.
            var updateFilePath = GetUpdatesXml(updateToAdd.CompanyName, updateToAdd.IsClientServerProduct);
            if (updateToAdd.IsClientServerProduct)
            {
                try
                {
                    // For client-server products the index lives on a server path; any failure to
                    // reach it is logged and becomes a fault coded with
                    // ServerNotAvailableException, before any lock is taken.
                    PathHelper.CheckServerPathAvailable(updateFilePath);
                }
                catch (Exception serverException)
                {
                    Logger.Error(serverException);
                    throw new FaultException("Bitte überprüfen Sie die Verbindung zum Server. Die Aktualisierung konnte nicht nach " + updateFilePath + " kopiert werden", new FaultCode(new ServerNotAvailableException().GetType().ToString()));
                }
            }

            PathHelper.NetsetupLogger.Info(string.Format(CultureInfo.CurrentCulture, "Add update {0} to updates", updateToAdd.SetupCode));

            // Every exception inside this block leaves as a FaultException: faults pass through
            // unchanged, while IO, access and other errors are logged and wrapped with the index
            // path.
            try
            {
                // The exclusive lock on the index covers the whole sequence of replacing the old
                // package, copying the new one and saving.
                using (PathHelper.GetTemporaryExclusiveFileStream(updateFilePath))
                {
                    var updates = XmlHelper.ReadUpdateXml(updateFilePath);

                    // Every entry sharing the new setup code counts as an earlier registration of
                    // the same product.
                    var updatesToUpdate = updates.Updates.Where(u => u.SetupCode.Equals(updateToAdd.SetupCode)).ToList();
                    var updateIsInUpdateFile = updatesToUpdate.Any();


                    // check if update with same version already exist
                    var existingUpdateWithSameVersion = updatesToUpdate.FirstOrDefault(item => item.Version.Equals(updateToAdd.Version));
                    // Re-adding a setup code and version that are already registered reuses the
                    // existing id, so the package lands in the existing id folder and no second
                    // entry is written; for example, existing id A at 2.0 plus new id B at 2.0
                    // gives id A.
                    if (existingUpdateWithSameVersion != null)
                    {
                        // bacause of different update ids we have to set the update id from the existing one
                        updateToAdd.UpdateId = existingUpdateWithSameVersion.UpdateId;
                    }

                    // check if update with a higher or same version already exist
                    if (updateIsInUpdateFile)
                    {
                        // Only the first matching entry is compared: if it is newer, for example
                        // 3.1 against an added 3.0, the add is rejected; an equal or lower version
                        // is replaced.
                        if (updatesToUpdate.First().Version > updateToAdd.Version)
                        {
                            PathHelper.NetsetupLogger.Info(string.Format(CultureInfo.CurrentCulture, "Add update {0} skipped, existing update with higher version found", updateToAdd.SetupCode));
                            throw new FaultException(
                                "Die Aktualisierung ist ungültig: Eine neuere Version wurde schon hinzugefügt",
                                new FaultCode(new InvalidUpdateException().GetType().ToString()));
                        }

                        // delete the old update file
                        try
                        {
                            // The old package path is rebuilt from the updates folder, the old
                            // entry's id and its file name.
                            var updatesFolder = Path.GetDirectoryName(updateFilePath);
                            var oldUpdateFolder = Path.Combine(updatesFolder, updatesToUpdate.First().UpdateId.ToString());
                            var oldUpdateFilePath = Path.Combine(oldUpdateFolder, updatesToUpdate.First().File);
                            // Deletion happens only when the file name from the xml resolves
                            // inside the old id folder; a name that climbs out of it is just
                            // logged.
                            if (IsPathInsideFolder(oldUpdateFilePath, oldUpdateFolder))
                            {
                                File.Delete(oldUpdateFilePath);
                                // Directory.Delete without recursion succeeds only if the folder
                                // is empty once the package is gone; otherwise the IOException is
                                // caught below.
                                Directory.Delete(Path.GetDirectoryName(oldUpdateFilePath));

                                // Polls about once per millisecond, for at most 4999 tries, until
                                // the folder is gone, because a folder deletion can still be
                                // pending when the same id folder is recreated below.
                                var pollCount = 0;
                                while (Directory.Exists(Path.GetDirectoryName(oldUpdateFilePath)) && ++pollCount < 5000)
                                {
                                    System.Threading.Thread.Sleep(1);
                                }
                            }
                            else
                            {
                                Logger.Error("delete old patch skipped, invalid file path: " + oldUpdateFilePath);
                            }
                        }
                        catch (IOException ioException)
                        {
                            // fail silently (it just could be, that the directory has already been deleted)
                            Logger.Error(ioException, "delete old patch failed");
                        }

                        // remove the element from updates if the new one is not an update of the same version
                        if (existingUpdateWithSameVersion == null)
                        {
                            // A different version drops the old entry so that only the new one is
                            // written back; the same version keeps the old entry for reuse.
                            updates.Updates.Remove(updatesToUpdate.First());
                        }
                    }

                    // copy the new file
                    var updateFolder = Path.Combine(Path.GetDirectoryName(updateFilePath), updateToAdd.UpdateId.ToString());
                    // The package goes to updates folder\id\file and comes from setup folder\file.
                    var updatePath = Path.Combine(updateFolder, updateToAdd.File);
                    var sourcePath = Path.Combine(setupFolderPath, updateToAdd.File);
                    // Both target and source must resolve inside their folders; a file name whose
                    // path segments leave them is rejected as invalid.
                    if (!IsPathInsideFolder(updatePath, updateFolder) || !IsPathInsideFolder(sourcePath, setupFolderPath))
                    {
                        PathHelper.NetsetupLogger.Info(@"CopyUpdateToUpdatesFolder - Invalid file name: " + updateToAdd.File);
                        throw new FaultException("Die Aktualisierung ist ungültig - ungültiger Dateiname in update.xml", new FaultCode(new InvalidUpdateException().GetType().ToString()));
                    }
                    var directory = Path.GetDirectoryName(updatePath);
                    // GetDirectoryName returns null for a root path, so a target without a parent
                    // folder is rejected here.
                    if (string.IsNullOrEmpty(directory))
                    {
                        PathHelper.NetsetupLogger.Info(@"CopyUpdateToUpdatesFolder - Invalid directory: " + updatePath);
                        throw new FaultException(@"Die Aktualisierung ist ungültig - ungültiges Verzeichnis '" + updatePath + "'");
                    }

                    try
                    {
                        // CreateDirectory does nothing when the folder already exists.
                        Directory.CreateDirectory(directory);
                        if (File.Exists(updatePath))
                        {
                            // A read-only target left by an earlier copy would make the
                            // overwriting File.Copy fail, so its attributes are reset first.
                            File.SetAttributes(updatePath, FileAttributes.Normal);
                        }
                        File.Copy(sourcePath, updatePath, true);
                    }
                    catch (IOException ioException)
                    {
                        // Copy IO errors get their own message naming the target folder; that
                        // fault then passes the outer FaultException handler unchanged.
                        Logger.Error(ioException, "CopyUpdateToUpdatesFolder");
                        throw new FaultException("Die Aktualisierung konnte nicht nach " + directory + " kopiert werden");
                    }

                    // if no update with the same version is in the update xml, add the new one to it.
                    if (existingUpdateWithSameVersion == null)
                    {
                        // Only a new version is added and saved; on a same-version re-add the
                        // index stays as it is and only the file is refreshed.
                        updates.Add(updateToAdd);
                        XmlHelper.SaveXml(updates, updateFilePath);
                    }
                }
            }
            catch (FaultException)
            {
                // Rethrows faults raised above, so the generic Exception handler does not wrap
                // them again.
                throw;
            }
            catch (IOException ioException)
            {
                Logger.Error(ioException);
                throw new FaultException("Fehler beim Zugriff auf " + updateFilePath);
            }
            catch (UnauthorizedAccessException unauthorizedAccessException)
            {
                Logger.Error(unauthorizedAccessException);
                throw new FaultException("Fehler beim Zugriff auf " + updateFilePath + ". Bitte überprüfen Sie, ob Sie ausreichende Zugriffsrechte auf die Datei besitzen");
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
                // Any other error reaches the caller with its full text inside the fault message.
                throw new FaultException("Fehler: " + exception);
            }

            // delete the update from the potential update list
            PotentialUpdateController.RemovePotentialUpdate(updateToAdd);

            // The returned update carries the id actually used, which can be an existing entry's
            // id rather than the one passed in.
            return updateToAdd;
        }

        private static bool IsPathInsideFolder(string path, string folder)
        {
            var fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Merges the index entries of every folder from PathHelper.UpdatesFolderList.
        /// </summary>
        private static UpdateCollection GetAllUpdates()
        {
            var updates = new UpdateCollection();

            var folders = PathHelper.UpdatesFolderList();
            foreach (var folder in folders)
            {
                var updateFolderList = XmlHelper.ReadUpdateXml(Path.Combine(folder, "updates.xml")).Updates.ToList();
                // Each entry is cast to Update to reach CompanyName and IsClientServerProduct.
                var updateFolderTypes = updateFolderList.ConvertAll(u => (Update)u);
                // An entry is kept only if its package exists at UpdatesFolder(company,
                // client-server)\id\file; that folder is recomputed from the entry, not taken from
                // the folder being scanned.
                var filesInFolder = updateFolderTypes.ToList().Where(update => File.Exists(Path.Combine(PathHelper.UpdatesFolder(update.CompanyName, update.IsClientServerProduct), update.UpdateId.ToString(), update.File)));
                filesInFolder.ToList().ForEach(updates.Add);
            }

            // Entries without a package file are dropped without logging, and an empty folder list
            // gives an empty collection.
            return updates;
        }
    }
}
