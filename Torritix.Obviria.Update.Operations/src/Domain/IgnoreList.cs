using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// What the scans leave out, kept in IgnoreList.xml in the service's data folder: the ISV
    /// locks (device component IDs whose driver the user keeps), and the updates installed by the
    /// service, which are not offered again.
    /// &lt;IgnoreList&gt;&lt;IsvLock id="" name="" /&gt;&lt;Update releaseID="" installed="true" date="" /&gt;&lt;/IgnoreList&gt;
    /// </summary>
    internal static class IgnoreList
    {
        private const string ROOT = "IgnoreList";
        private const string ISV_LOCK = "IsvLock";
        private const string UPDATE = "Update";

        private static readonly object _Sync = new object();

        private static string FilePath => Path.Combine(ServiceCfg.ApplicationData.FullPath, "IgnoreList.xml");

        public static List<ISVComponent> IsvLocks
        {
            get
            {
                lock (_Sync)
                {
                    return Load().Root.Elements(ISV_LOCK).Select(element => new ISVComponent((string)element.Attribute("id"), (string)element.Attribute("name"))).ToList();
                }
            }
        }

        public static void AddIsvLock(string id, string name)
        {
            Change(root =>
            {
                root.Elements(ISV_LOCK).Where(element => (string)element.Attribute("id") == id).Remove();
                root.Add(new XElement(ISV_LOCK, new XAttribute("id", id), new XAttribute("name", name ?? string.Empty)));
            });
        }

        public static void RemoveIsvLock(string id)
        {
            Change(root => root.Elements(ISV_LOCK).Where(element => (string)element.Attribute("id") == id).Remove());
        }

        public static void RemoveAllIsvLocks()
        {
            Change(root => root.Elements(ISV_LOCK).Remove());
        }

        /// <summary>
        /// True when the service installed this release.
        /// </summary>
        public static bool CheckIfUpdateLocked(string releaseId)
        {
            lock (_Sync)
            {
                return Load().Root.Elements(UPDATE).Any(element => (string)element.Attribute("releaseID") == releaseId && (bool)element.Attribute("installed"));
            }
        }

        /// <summary>
        /// Records the outcome of the release's last install.
        /// </summary>
        public static void RememberInstalledUpdate(string releaseId, bool isInstalled, DateTime date)
        {
            Change(root =>
            {
                root.Elements(UPDATE).Where(element => (string)element.Attribute("releaseID") == releaseId).Remove();
                root.Add(new XElement(UPDATE, new XAttribute("releaseID", releaseId), new XAttribute("installed", isInstalled), new XAttribute("date", date)));
            });
        }

        private static XDocument Load()
        {
            return File.Exists(FilePath) ? XDocument.Load(FilePath) : new XDocument(new XElement(ROOT));
        }

        private static void Change(Action<XElement> change)
        {
            lock (_Sync)
            {
                var document = Load();
                change(document.Root);
                Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                document.Save(FilePath);
            }
        }
    }
}
