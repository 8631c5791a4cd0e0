namespace Torritix.RALTARIO.ViewModels.Base
{
    // Using Directives
    using System.Collections.Generic;
    using Clarity.MVVM;
    using RALTARIO.ViewModels.Extensions;
    using RALTARIO.ViewModels.Interface;

    /// <summary>
    /// ReadyForInstallViewModelBase class
    /// </summary>
    public class ReadyForInstallViewModelBase : ViewModel, IReadyForInstallViewModel
    {
        private List<ComponentInfo> _successfullyDownloadedUpdates;

        /// <summary>
        /// Intializes a new instance of the ReadyForInstallViewModel class and accepts a list of downloaded updates.
        /// </summary>
        public ReadyForInstallViewModelBase(List<ComponentInfo> downloadedUpdates)
        {
            // The list is stored as given, not copied, so changes by the caller show through
            // SuccessfullyDownloadedUpdates.
            _successfullyDownloadedUpdates = downloadedUpdates;
        }

        /// <summary>
        /// Gets the list of downloaded updates.
        /// </summary>
        public List<ComponentInfo> SuccessfullyDownloadedUpdates
        {
            get
            {
                return _successfullyDownloadedUpdates;
            }
        }

    }
}
