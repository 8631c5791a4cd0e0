using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.Obviria.Update.Custom;

namespace Torritix.Obviria.Update.Plugin
{
    /// <summary>
    /// The updates of one plugin, as groups of files.
    /// </summary>
    [Serializable]
    public sealed class ComponentRequestInfo
    {
        public ComponentRequestInfo(List<ComponentRequestGroupInfo> requestGroupList)
        {
            RequestGroupList = requestGroupList;
        }

        public List<ComponentRequestGroupInfo> RequestGroupList { get; }

        public ComponentRequestGroupInfo GetGroup(Guid uniqueId)
        {
            return RequestGroupList.First(group => group.UniqueID == uniqueId);
        }
    }

    /// <summary>
    /// One update of a plugin and the files it is made of.
    /// </summary>
    [Serializable]
    public sealed class ComponentRequestGroupInfo
    {
        public Guid UniqueID { get; set; }
        public string ReleaseId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public Version VendorVersion { get; set; }
        public DateTime ReleaseDate { get; set; }
        public Criticality Criticality { get; set; }
        public ComponentType ComponentType { get; set; }
        public Category Category { get; set; }
        public long FileSize { get; set; }
        public Uri ImportantInfoUrl { get; set; }
        public List<ComponentRequestItemInfo> RequestItemList { get; set; } = new List<ComponentRequestItemInfo>();
    }

    /// <summary>
    /// One file a plugin asks for: where it comes from, where it goes and its hash.
    /// </summary>
    [Serializable]
    public sealed class ComponentRequestItemInfo
    {
        public Uri RequestUri { get; set; }
        public string FilePathName { get; set; }
        public HashInfo Hash { get; set; }

        /// <summary>
        /// An item is valid when it names both its source and a rooted target path inside the
        /// plugin's download folder.
        /// </summary>
        public bool IsValid(IPluginContext pluginContext)
        {
            return RequestUri != null && !string.IsNullOrWhiteSpace(FilePathName) && System.IO.Path.IsPathRooted(FilePathName)
                && System.IO.Path.GetFullPath(FilePathName).StartsWith(System.IO.Path.GetFullPath(pluginContext.DownloadPath).TrimEnd(System.IO.Path.DirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar);
        }

        /// <summary>
        /// The answer for this item; an invalid item always fails.
        /// </summary>
        public ResponseItemInfo ToResponseItemInfoWithValidation(IPluginContext pluginContext, ResponseState responseState)
        {
            return new ResponseItemInfo(RequestUri, FilePathName, IsValid(pluginContext) ? responseState : ResponseState.Failed);
        }
    }

    [Serializable]
    public sealed class HashInfo
    {
        public byte[] Data { get; set; }
        public HashAlgorithmName AlgorithmName { get; set; }
    }
}
