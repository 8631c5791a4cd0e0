namespace Torritix.Obviria.Update
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Snapshot of the service's current operation: its stage and completion, who started it, and
    /// whether it has ended, and how.
    /// </summary>
    [Serializable]
    [DataContract(Name = "OperationProgress")]
    public class OperationProgress
    {
        [DataMember(Name = "OperationId")]
        public Guid OperationId { get; protected set; }

        /// <summary>
        /// Name of the application that started the operation.
        /// </summary>
        [DataMember(Name = "Owner")]
        public string Owner { get; protected set; }

        /// <summary>
        /// Name of the service method that started the operation, for example "ApplyUpdates".
        /// </summary>
        [DataMember(Name = "InvocationName")]
        public string InvocationName { get; protected set; }

        [DataMember(Name = "Stage")]
        public ProgressStage Stage { get; protected set; }

        [DataMember(Name = "ItemName")]
        public string ItemName { get; protected set; }

        [DataMember(Name = "CurrentItem")]
        public int CurrentItem { get; protected set; }

        [DataMember(Name = "TotalItem")]
        public int TotalItem { get; protected set; }

        /// <summary>
        /// Completion of the current stage, 0 to 1.
        /// </summary>
        [DataMember(Name = "StageCompletion")]
        public float StageCompletion { get; protected set; }

        /// <summary>
        /// Completion of the whole operation, 0 to 1.
        /// </summary>
        [DataMember(Name = "Completion")]
        public float Completion { get; protected set; }

        [DataMember(Name = "BytesDownloaded")]
        public long BytesDownloaded { get; protected set; }

        [DataMember(Name = "TotalBytesToDownload")]
        public long TotalBytesToDownload { get; protected set; }

        [DataMember(Name = "IsCancellationRequested")]
        public bool IsCancellationRequested { get; protected set; }

        [DataMember(Name = "IsFaulted")]
        public bool IsFaulted { get; protected set; }

        [DataMember(Name = "IsCanceled")]
        public bool IsCanceled { get; protected set; }

        [DataMember(Name = "IsCompleted")]
        public bool IsCompleted { get; protected set; }

        /// <summary>
        /// Message of the exception that faulted the operation; null otherwise.
        /// </summary>
        [DataMember(Name = "ExceptionMessage")]
        public string ExceptionMessage { get; protected set; }

        public OperationProgress(Guid operationId, string owner, string invocationName, ProgressStage stage, string itemName, int currentItem, int totalItem,
            float stageCompletion, float completion, long bytesDownloaded, long totalBytesToDownload,
            bool isCancellationRequested, bool isFaulted, bool isCanceled, bool isCompleted, Exception exception)
        {
            this.OperationId = operationId;
            this.Owner = owner;
            this.InvocationName = invocationName;
            this.Stage = stage;
            this.ItemName = itemName;
            this.CurrentItem = currentItem;
            this.TotalItem = totalItem;
            this.StageCompletion = stageCompletion;
            this.Completion = completion;
            this.BytesDownloaded = bytesDownloaded;
            this.TotalBytesToDownload = totalBytesToDownload;
            this.IsCancellationRequested = isCancellationRequested;
            this.IsFaulted = isFaulted;
            this.IsCanceled = isCanceled;
            this.IsCompleted = isCompleted;
            this.ExceptionMessage = exception?.Message;
        }
    }
}
