using System;
using System.Collections.ObjectModel;

namespace Torritix.Obviria.Update.Custom
{
    /// <summary>
    /// Hash algorithms a plugin names for its files.
    /// </summary>
    public enum HashAlgorithmName
    {
        MD5,
        SHA1,
        SHA256,
        SHA384,
        SHA512
    }

    /// <summary>
    /// Where the host is when it tells a plugin about one of its files.
    /// </summary>
    public enum HostStage
    {
        Preparation,
        Downloaded
    }

    /// <summary>
    /// What became of a file that a plugin asked for.
    /// </summary>
    public enum ResponseState
    {
        Failed,
        Success,
        Downloaded,
        NotApplicable
    }

    /// <summary>
    /// The host's answer for one requested file.
    /// </summary>
    [Serializable]
    public sealed class ResponseItemInfo
    {
        public ResponseItemInfo(Uri requestUri, string filePathName, ResponseState state)
        {
            RequestUri = requestUri;
            FilePathName = filePathName;
            State = state;
        }

        public Uri RequestUri { get; }

        public string FilePathName { get; }

        public ResponseState State { get; }
    }

    /// <summary>
    /// The host's answers for all the files of one request.
    /// </summary>
    [Serializable]
    public sealed class ResponseInfo
    {
        public ResponseInfo(ReadOnlyCollection<ResponseItemInfo> responseItemList)
        {
            ResponseItemList = responseItemList;
        }

        public ReadOnlyCollection<ResponseItemInfo> ResponseItemList { get; }
    }

    [Serializable]
    public sealed class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(HostStage stage, ResponseItemInfo responseItemInfo)
        {
            Stage = stage;
            ResponseItemInfo = responseItemInfo;
        }

        public HostStage Stage { get; }

        public ResponseItemInfo ResponseItemInfo { get; }
    }

    /// <summary>
    /// Progress that a plugin reports while it gathers its request.
    /// </summary>
    [Serializable]
    public sealed class RequestProgressInfo
    {
    }

    /// <summary>
    /// Progress that a plugin reports while it installs.
    /// </summary>
    [Serializable]
    public sealed class UpdateProgressInfo
    {
    }

    /// <summary>
    /// Progress handed to a plugin across its application domain boundary; the host does not
    /// follow it.
    /// </summary>
    public sealed class MarshalProgress<T> : MarshalByRefObject, IProgress<T>
    {

        public void Report(T value)
        {
        }
    }
}
