/*
 * Keeps the pending-install list, together with the application it belongs to, as one JSON string
 * in the PendingInstallPackages config setting so it persists beyond the process. Every method
 * reads that string, deserializes it into a fresh PendingInstallUpdatesData, changes the copy and
 * writes a whole new serialization back, with nothing cached between calls. An empty string means
 * no data. Reset must run before Update or Add with a non-empty list; otherwise those calls throw
 * InvalidOperationException.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.ServiceShell.Configuration;

namespace Torritix.Obviria.Update.Operations.Domain
{
    /// <summary>
    /// Static class that handles singleton with access to persistent service parameter "Pending Install Updates List" stored in the config.
    /// </summary>
    internal static class PersistentPendingInstallUpdate
    {
        /// <summary>
        /// True only when the stored string equals string.Empty, which is the value Clear writes.
        /// </summary>
        public static bool IsEmpty => (string)ServiceCfg.UpdateScheduler.PendingInstallPackages == string.Empty;
        
        public static void Clear()
        {
            ServiceCfg.UpdateScheduler.PendingInstallPackages = string.Empty;
        }

        /// <summary>
        /// Each call returns a newly deserialized object, so changes to it are saved only when
        /// written back through a method here; a null or empty setting gives null.
        /// </summary>
        public static PendingInstallUpdatesData Get()
        {
            ConfigValue<string> pendingInstallPackages = ServiceCfg.UpdateScheduler.PendingInstallPackages;
            if (!string.IsNullOrEmpty(pendingInstallPackages))
            {
                return DeserializeJson<PendingInstallUpdatesData>(pendingInstallPackages);
            }
            return null;
        }

        /// <summary>
        /// Replaces whatever was stored, both application and list, without reading it first.
        /// </summary>
        public static void Reset(ApplicationInfo applicationInfo, List<TorritixUpdatePackageInfo> pendingUpdates)
        {
            if (applicationInfo == null) throw new System.ArgumentNullException(nameof(applicationInfo));
            if (pendingUpdates == null) throw new System.ArgumentNullException(nameof(pendingUpdates));

            ServiceCfg.UpdateScheduler.PendingInstallPackages = SerializeJson<PendingInstallUpdatesData>(new PendingInstallUpdatesData(applicationInfo, pendingUpdates));
        }

        public static void Reset(ApplicationInfo applicationInfo)
        {
            if (applicationInfo == null) throw new System.ArgumentNullException(nameof(applicationInfo));

            // Same as the two-argument Reset with an empty list; this is what makes later Update
            // and Add calls valid.
            ServiceCfg.UpdateScheduler.PendingInstallPackages = SerializeJson<PendingInstallUpdatesData>(new PendingInstallUpdatesData(applicationInfo, new List<TorritixUpdatePackageInfo>()));
        }

        public static void Update(ApplicationInfo applicationInfo)
        {
            if (applicationInfo == null) throw new System.ArgumentNullException(nameof(applicationInfo));

            PendingInstallUpdatesData pendingInstallUpdatesData = Get();
            // Writes only when nothing is stored or the stored application differs by the !=
            // operator; the existing list is kept, or an empty one is used if there was none.
            if (pendingInstallUpdatesData == null || pendingInstallUpdatesData.ApplicationInfo != applicationInfo)
            {
                ServiceCfg.UpdateScheduler.PendingInstallPackages = SerializeJson<PendingInstallUpdatesData>(new PendingInstallUpdatesData(applicationInfo, pendingInstallUpdatesData?.PendingInstallUpdates ?? new List<TorritixUpdatePackageInfo>()));
            }
        }

        public static void Update(IList<TorritixUpdatePackageInfo> pendingUpdates)
        {
            if (pendingUpdates == null) throw new System.ArgumentNullException(nameof(pendingUpdates));

            // An empty input returns before reading config, so it does not throw even if Reset was
            // never called.
            if (pendingUpdates.Count > 0)
            {
                PendingInstallUpdatesData pendingInstallUpdatesData = Get();
                if (pendingInstallUpdatesData == null) throw new System.InvalidOperationException("Pending update list must be initialized with Reset call first");

                // Union drops duplicates by the package type's equality: stored [A, B] merged with
                // [B, C] becomes [A, B, C], so the count goes from 2 to 3 and the list is saved.
                List<TorritixUpdatePackageInfo> updated = pendingInstallUpdatesData.PendingInstallUpdates.Union(pendingUpdates).ToList();
                // An unchanged count means nothing new was merged in, so the config write is
                // skipped.
                if (updated.Count != pendingInstallUpdatesData.PendingInstallUpdates.Count)
                {
                    ServiceCfg.UpdateScheduler.PendingInstallPackages = SerializeJson<PendingInstallUpdatesData>(new PendingInstallUpdatesData(pendingInstallUpdatesData.ApplicationInfo, updated));
                }
            }
        }

        public static void Add(IList<TorritixUpdatePackageInfo> pendingUpdates)
        {
            if (pendingUpdates == null) throw new System.ArgumentNullException(nameof(pendingUpdates));
            
            if (pendingUpdates.Count > 0)
            {
                PendingInstallUpdatesData data = Get();
                if (data == null) throw new System.InvalidOperationException("Pending update list must be initialized with Reset call first");

                // Unlike Update, AddRange keeps duplicates, and the list is saved whenever the
                // input is non-empty.
                data.PendingInstallUpdates.AddRange(pendingUpdates);

                ServiceCfg.UpdateScheduler.PendingInstallPackages = SerializeJson<PendingInstallUpdatesData>(new PendingInstallUpdatesData(data.ApplicationInfo, data.PendingInstallUpdates));
            }
        }

        public static void Remove(IList<TorritixUpdatePackageInfo> pendingUpdates)
        {
            if (pendingUpdates == null) throw new System.ArgumentNullException(nameof(pendingUpdates));

            PendingInstallUpdatesData pendingInstallUpdatesData = Get();
            // Missing stored data or an empty input is ignored rather than thrown, unlike in
            // Update and Add.
            if (pendingInstallUpdatesData != null && pendingUpdates.Count > 0)
            {
                // The set matches items by the package type's default equality, and RemoveAll
                // drops every stored entry that matches, including repeated ones.
                HashSet<TorritixUpdatePackageInfo> set = new HashSet<TorritixUpdatePackageInfo>(pendingUpdates);
                int count = pendingInstallUpdatesData.PendingInstallUpdates.Count;
                pendingInstallUpdatesData.PendingInstallUpdates.RemoveAll(set.Contains);

                // Saved only when RemoveAll dropped at least one entry.
                if (pendingInstallUpdatesData.PendingInstallUpdates.Count != count)
                {
                    ServiceCfg.UpdateScheduler.PendingInstallPackages = SerializeJson<PendingInstallUpdatesData>(new PendingInstallUpdatesData(pendingInstallUpdatesData.ApplicationInfo, pendingInstallUpdatesData.PendingInstallUpdates));
                }
            }
        }

        /// <summary>
        /// T selects the data contract; the input is written with it into memory and the bytes are
        /// returned as a UTF-8 string.
        /// </summary>
        private static string SerializeJson<T>(object input)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(stream, input);
                byte[] bytes = stream.ToArray();
                return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Reads a T back from the string; text that is not valid JSON for T makes ReadObject
        /// throw, and Get passes that on to its callers.
        /// </summary>
        private static T DeserializeJson<T>(string json)
        {
            using (MemoryStream stream = new MemoryStream(Encoding.Unicode.GetBytes(json)))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
            }
        }
    }
}
