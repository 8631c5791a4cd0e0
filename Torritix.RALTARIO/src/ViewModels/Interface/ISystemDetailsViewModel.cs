using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using Torritix.GUI.Core.Extensions;

namespace Torritix.RALTARIO.ViewModels.Interface
{
    /// <summary>
    /// Provides an interface for the System Details View Model.
    /// </summary>
    public interface ISystemDetailsViewModel : IViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the listing of detail entries.
        /// </summary>
        List<SystemDetailsEntryItem> DetailListing { get; set; }

        /// <summary>
        /// Gets or sets the name of the sort column.
        /// </summary>
        string SortColumn { get; set; }

        /// <summary>
        /// Gets or sets the direction of the sort.
        /// </summary>
        ListSortDirection SortDirection { get; set; }

        /// <summary>
        /// Gets the Export Command.
        /// </summary>
        ICommand ExportCommand { get; }

        /// <summary>
        /// Gets a value indicating whether the header is in the state of creating a preview Xml vs available to export.
        /// </summary>
        bool IsSystemDetailAvailable { get; }

        /// <summary>
        /// Gets a value indicating whether the header is loading.
        /// </summary>
        bool IsLoading { get; }

        /// <summary>
        /// Gets InventoryXml if it is not null, otherwise it updates Inventory directory on current task.
        /// </summary>
        void GetInventoryData();
    }
}
