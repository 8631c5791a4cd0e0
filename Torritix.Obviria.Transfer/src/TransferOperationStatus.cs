namespace Torritix.Obviria.Transfer
{
    /// <summary>
    /// State of a file transfer operation. Completed, Failed and Canceled are final.
    /// </summary>
    public enum TransferOperationStatus
    {
        Queued,
        Transferring,
        Completed,
        Failed,
        Canceled
    }
}
