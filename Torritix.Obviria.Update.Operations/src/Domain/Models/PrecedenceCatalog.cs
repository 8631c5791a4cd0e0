/*
 * Reads a precedence catalog XML and filters candidate update components with its green and black
 * lists. The constructor chooses the file, with a configured demo file taking priority, and fills
 * the lists that the methods later read. Blacklisted ReleaseIDs and components released too
 * recently are dropped, and the dropped IDs are also passed with the kept list to
 * DupCatalogAnalyzer.RemoveNodesStartingAtRoot.
 */
namespace Torritix.Obviria.Update.Operations.Domain.Models
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using LegacyDCU.UpdatesAnalyzer;
    using LegacyDCU.UpdatesAnalyzer.UpdateObjects;
    using ServiceShell.Configuration;
    using XmlModels;

    internal class PrecedenceCatalog
    {
        private const string RemoteLocation = @"https://updater.vendor.example/non_du/ClientService/Catalog/Platform/";

        public static string CabFileName = "PrecedenceCatalog" + CabExtension;

        public static string XmlFileName = "PrecedenceCatalog" + XmlExtension;

        /// <summary>
        /// Static initializers run in textual order, so this must stay below CabFileName; placed
        /// above it, it would join RemoteLocation to a still-null CabFileName and yield only the
        /// folder path.
        /// </summary>
        public static string RemoteCabLocation = RemoteLocation + CabFileName;

        private const string FileName = "PrecedenceCatalog";

        private const string CabExtension = ".cab";

        private const string XmlExtension = ".xml";

        private static readonly Torritix.Obviria.Logger.ILog Logger = Torritix.Obviria.Logger.LogManager.GetLogger(typeof(PrecedenceCatalog));

        /// <summary>
        /// The three lists stay null when the constructor returns early; every method here checks
        /// the list it reads for null before use.
        /// </summary>
        public List<SoftwareComponent> GreenList { get; set; }

        public List<SoftwareComponent> BlackList { get; set; }

        public List<SoftwareComponent> HiddenList { get; set; }

        /// <summary>
        /// With no demo file configured, a null, empty or nonexistent catalogLocation leaves the
        /// object unloaded instead of throwing.
        /// </summary>
        public PrecedenceCatalog(string catalogLocation)
        {
            var demoPrecedenceCatalogFile = ServiceCfg.PrecedenceDemoMode.PrecedenceCatalogFile;

            if (string.IsNullOrEmpty(demoPrecedenceCatalogFile))
            {
                if (string.IsNullOrEmpty(catalogLocation) || !File.Exists(catalogLocation))
                {
                    return;

                }
            }

            string presedenceCatalogLocation = string.IsNullOrEmpty(demoPrecedenceCatalogFile) ? catalogLocation : demoPrecedenceCatalogFile;
            Logger.Info($"Loading precedence catalog: [{presedenceCatalogLocation}].");

            var catalog = XmlSerialized.LoadFromFile<PresedenceCatalog>(presedenceCatalogLocation);

            GreenList = catalog.GreenList.PriorityUpdates;
            BlackList = catalog.BlackList.DemotedUpdates;
            HiddenList = catalog.HiddenList.MandatoryUpdates;
        }

        private void LogBlackListItems()
        {
            if (BlackList == null || BlackList.Count < 1)
            {
                Logger.Info("No components have been deprecated.");
                return;
            }

            Logger.Info("The following components are deprecated:");
            int itemCounter = 0;
            foreach (var item in BlackList)
            {
                Logger.Info($"[{++itemCounter}] {item.ReleaseID}");
            }
        }

        /// <summary>
        /// Returns the input list itself when nothing is blacklisted or nothing matches, and a new
        /// list otherwise, so callers must not rely on getting a copy.
        /// </summary>
        public List<ComponentInfo> RemoveBlackListComponents(List<ComponentInfo> updateComponents)
        {
            LogBlackListItems();

            if (BlackList == null || BlackList.Count < 1)
            {
                return updateComponents;
            }

            List<string> blackListIds = BlackList.Select(blackList => blackList.ReleaseID).ToList();
            // Matching is by exact ReleaseID string; for example, blacklisted IDs {A, B} against
            // components A and C yield one match, A.
            List<ComponentInfo> updatesWereFiltered = updateComponents.Where(update => blackListIds.Contains(update.SoftwareComponent.ReleaseID)).ToList();
            if (updatesWereFiltered.Count < 1)
            {
                Logger.Info("There were no deprecated components found in the catalog.");
                return updateComponents;
            }

            Logger.Info("Removing the following deprecated components from the applicability check:");
            int itemCounter = 0;
            foreach (var item in updatesWereFiltered)
            {
                Logger.Info($"[{++itemCounter}] {item}");
            }

            List<ComponentInfo> filteredComponents;
            // Except removes the matched items under ComponentInfo's equality and also collapses
            // duplicates among the rest, since it yields distinct elements.
            filteredComponents = updateComponents.Except(updatesWereFiltered).ToList();
            DupCatalogAnalyzer.RemoveNodesStartingAtRoot(filteredComponents, blackListIds);
            return filteredComponents;
        }

        public void LogGreenListItems()
        {
            if (GreenList == null || GreenList.Count < 1)
            {
                Logger.Info("No priority components are available.");
                return;
            }

            Logger.Info("The following priority components are available:");
            int itemCounter = 0;
            foreach (var item in GreenList)
            {
                Logger.Info($"[{++itemCounter}] {item.ReleaseID}");
            }
        }

        /// <summary>
        /// Keeps a component when it is greenlisted, when its ReleaseDate does not parse, or when
        /// at least installDelayInDays have passed by timeOfCheck. Example: delay 7 and release 10
        /// days earlier gives 10, not below 7, so kept; 3 days gives 3 &lt; 7, so removed.
        /// </summary>
        public List<ComponentInfo> RemoveDelayedComponents(int installDelayInDays, List<ComponentInfo> updateComponents, System.DateTime timeOfCheck,
            bool isAppConsiderGreenlist)
        {
            var toBeRemoved = new List<ComponentInfo>();
            List<string> greenListIds = new List<string>();
            // Without a GreenList, or with isAppConsiderGreenlist false, the ID list stays empty
            // and no component is exempt.
            if (GreenList != null & isAppConsiderGreenlist)
            {
                greenListIds = GreenList.Select(x => x.ReleaseID).ToList();
            }

            foreach (var comp in updateComponents)
            {
                DateTime componentReleaseDate;
                // DateTime.TryParse follows the current culture, so the same ReleaseDate text can
                // parse differently on other machines; a failed parse keeps the component.
                if (!(greenListIds.Contains(comp.SoftwareComponent.ReleaseID)) && DateTime.TryParse(comp.SoftwareComponent.ReleaseDate, out componentReleaseDate))
                {
                    // TotalDays is fractional and negative for release dates after timeOfCheck, so
                    // such components are removed whenever installDelayInDays is above that value,
                    // including zero.
                    if ((timeOfCheck - componentReleaseDate).TotalDays < installDelayInDays)
                    {
                        toBeRemoved.Add(comp);
                    }
                }
            }

            var delayedComponentIds = toBeRemoved.Select(x => x.SoftwareComponent.ReleaseID).ToList();
            var updatesWereFiltered = updateComponents.Except(toBeRemoved).ToList();
            DupCatalogAnalyzer.RemoveNodesStartingAtRoot(updatesWereFiltered, delayedComponentIds);

            return updatesWereFiltered;
        }
    }
}
