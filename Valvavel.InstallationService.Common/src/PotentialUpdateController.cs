using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceModel;
using NLog;

namespace Valvavel.InstallationService.Common
{
    /// <summary>
    /// Manager zum Laden und Hinzufügen von Potential Updates, um Daten zwischen Clients auszutauschen
    /// </summary>
    public sealed class PotentialUpdateController
    {
        private PotentialUpdateController()
        {
        }

        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Gibt den kompletten Pfad zur updates_potential.xml-Datei zurück
        /// </summary>
        /// <returns>Vollständiger Pfad</returns>
        public static string GetPotentialUpdatesXml(string companyName, bool isClientServerProduct)
        {
            // The file lives in a per-company folder, and the folder differs for client/server
            // products.
            return Path.Combine(PathHelper.UpdatesFolder(companyName, isClientServerProduct), "updates_potential.xml");
        }

        /// <summary>
        /// Methode zum Holen aller verfuegbaren Updates
        /// </summary>
        public static System.Collections.ObjectModel.Collection<IPotentialUpdate> GetAvailablePotentialUpdates()
        {
            return GetAllPotentialUpdates().PotentialUpdates;
        }

        /// <summary>
        /// Hinzufuegen eines neuen Potentialupdates
        /// </summary>
        /// <param name="potentialUpdate">Ein neues Potentialupdate</param>
        public static void AddPotentialUpdate(PotentialUpdate potentialUpdate)
        {
            // A null argument is ignored silently rather than reported as a fault.
            if (potentialUpdate == null)
            {
                return;
            }

            // Bestimmung des Pfades zur Datei
            string path = GetPotentialUpdatesXml(potentialUpdate.CompanyName, potentialUpdate.IsClientServerProduct);

            // Das aktuelle Setup auf dem Client gefunden - folglich verfügbar machen über den Server
            // für andere Clients
            if (potentialUpdate.IsClientServerProduct)
            {
                // For client/server products the server share is checked first, so an unreachable
                // server becomes a user-facing FaultException before any file is touched.
                try
                {
                    // Anrufmethode überprüft, ob der Server im Netzwerk angeschlossen ist
                    // und auf den Ordner zugegriffen werden kann.
                    PathHelper.CheckServerPathAvailable(path);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                    throw new FaultException(
                        @"Bitte überprüfen Sie die Verbindung zum Server. Die Aktualisierung konnte nicht nach " +
                        path + " kopiert werden");
                }
            }

            PathHelper.NetsetupLogger.Info(string.Format(CultureInfo.CurrentCulture, "Add potential update {0} to updates", potentialUpdate.SetupCode));

            try
            {
                // The exclusive stream is held for the whole read-modify-write so that other
                // clients cannot interleave writes to the shared file.
                using (PathHelper.GetTemporaryExclusiveFileStream(path))
                {
                    PotentialUpdateCollection pUpdates = XmlHelper.ReadXml<PotentialUpdateCollection>(path);
                    // ToList takes a snapshot so entries can be removed while iterating; every
                    // entry with the same setup code is replaced by the new one.
                    foreach (var outdatedPotentialUpdate in pUpdates.PotentialUpdates.Where(up => up.SetupCode.Equals(potentialUpdate.SetupCode)).ToList())
                    {
                        PathHelper.NetsetupLogger.Info("Remove old potential update " + outdatedPotentialUpdate.UpdateName);
                        pUpdates.PotentialUpdates.Remove(outdatedPotentialUpdate);
                    }
                    pUpdates.Add(potentialUpdate);
                    XmlHelper.SaveXml(pUpdates, path);
                }
            }
            catch (IOException ioEx)
            {
                Logger.Error(ioEx);
                throw new FaultException(string.Concat("Fehler beim Zugriff auf ", path));
            }
            catch (UnauthorizedAccessException uaEx)
            {
                Logger.Error(uaEx);
                throw new FaultException(string.Concat("Fehler beim Zugriff auf ", path,
                                                       ". Bitte überprüfen Sie, ob Sie ausreichende Zugriffsrechte auf die Datei besitzen"));
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                // Any other exception is wrapped as a fault with its full text so it reaches the
                // WCF client.
                throw new FaultException(string.Concat("Fehler: ", ex));
            }
        }

        /// <summary>
        /// Methode zum Löschen eines Potential-Updates
        /// </summary>
        /// <param name="potentialUpdate">Das Potential-Update, welches gelöscht werden soll</param>
        public static void RemovePotentialUpdate(Update potentialUpdate)
        {
            // A null argument, a missing file or a zero-length file all return without writing.
            if (potentialUpdate == null)
            {
                return;
            }

            // Bestimmung des Pfades zur Datei
            string path = GetPotentialUpdatesXml(potentialUpdate.CompanyName, potentialUpdate.IsClientServerProduct);

            // Überprüfen ob es die Datei gibt
            if (!File.Exists(path))
            {
                return;
            }

            // Größe der Datei ermitteln. Bei einer leeren Datei gibt es nichts zu entfernen
            if (new FileInfo(path).Length <= 0)
            {
                return;
            }

            PotentialUpdateCollection pUpdates = XmlHelper.ReadXml<PotentialUpdateCollection>(path);
            // Entries are removed by product id, not by setup code, so every potential update of
            // that product goes; unlike AddPotentialUpdate, this runs without the exclusive file
            // lock.
            foreach (var outdatedPotentialUpdate in pUpdates.PotentialUpdates.Where(p => p.ProductId == potentialUpdate.ProductId).ToList())
            {
                PathHelper.NetsetupLogger.Info("remove potential update " + outdatedPotentialUpdate.UpdateName);
                pUpdates.PotentialUpdates.Remove(outdatedPotentialUpdate);
            }
            XmlHelper.SaveXml(pUpdates, path);
        }

        private static PotentialUpdateCollection GetAllPotentialUpdates()
        {
            PotentialUpdateCollection pUpdates = new PotentialUpdateCollection();

            // Aggregates updates_potential.xml across every updates folder; entries are appended
            // without removing duplicates.
            foreach (string folder in PathHelper.UpdatesFolderList())
            {
                PotentialUpdateCollection companyPotentialUpdates = XmlHelper.ReadXml<PotentialUpdateCollection>(Path.Combine(folder, "updates_potential.xml"));
                companyPotentialUpdates.PotentialUpdates.ToList().ForEach(pUpdates.Add);
            }
            return pUpdates;
        }
    }
}
