using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torritix.Obviria.Update.Custom;

namespace Torritix.Obviria.Update.Plugin
{
    /// <summary>
    /// An update plugin: it names the files it needs, says which updates they make up, and
    /// installs them.
    /// </summary>
    public interface IUpdatePlugin
    {
        Guid UniqueID { get; }

        string DisplayName { get; }

        Task<ManifestRequestInfo> GetManifestInfoAsync(IProgress<RequestProgressInfo> progress, CancellationToken cancellationToken);

        Task<FileRequestInfo> GetFileInfoAsync(ResponseInfo responseInfo, IProgress<RequestProgressInfo> progress, CancellationToken cancellationToken);

        Task<UpdateResultInfo> UpdateAsync(ResponseInfo responseInfo, IProgress<UpdateProgressInfo> progress, CancellationToken cancellationToken);
    }

    /// <summary>
    /// What the host tells a plugin while it works for it: the folder its files go to, and each
    /// file's state (StateChanged).
    /// </summary>
    public interface IPluginContext
    {
        string DownloadPath { get; }

        event EventHandler<StateChangedEventArgs> StateChanged;

        void OnStateChanged(StateChangedEventArgs e);
    }

    /// <summary>
    /// The files a plugin needs to decide on its updates.
    /// </summary>
    [Serializable]
    public sealed class ManifestRequestInfo
    {
        public List<ComponentRequestItemInfo> RequestItemList { get; set; } = new List<ComponentRequestItemInfo>();
    }

    /// <summary>
    /// The updates a plugin offers, each with its files.
    /// </summary>
    [Serializable]
    public sealed class FileRequestInfo
    {
        public List<ComponentRequestGroupInfo> RequestGroupList { get; set; } = new List<ComponentRequestGroupInfo>();

        public ComponentRequestInfo ToComponentRequestInfo()
        {
            return new ComponentRequestInfo(RequestGroupList);
        }
    }

    [Serializable]
    public sealed class UpdateResultInfo
    {
        public bool RebootSystem { get; set; }
    }
}
