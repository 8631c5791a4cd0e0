namespace Torritix.GUI.Core.Constants
{
    public enum DownloadStatusValue
    {
        Success,
        Failed
    }
}
