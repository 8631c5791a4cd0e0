using System.Collections.Generic;
using Torritix.GUI.Core.Constants;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    // The types of the update view's former in-process update engine. The service does that work
    // now; UpdateViewModelBase keeps their callbacks (never called) and these carry only what
    // those callbacks read.

    /// <summary>
    /// Arguments of an inventory scan.
    /// </summary>
    public class ScanArguments
    {
    }

    /// <summary>
    /// Counts of an inventory collector update.
    /// </summary>
    public class InternalUpdateResults
    {
    }

    /// <summary>
    /// A driver of the driver library and its install state.
    /// </summary>
    public class DriverInformation
    {
        public string Name { get; set; }

        public string ReleaseID { get; set; }

        public DriverUpdateState State { get; set; }
    }

    /// <summary>
    /// A driver as the driver library lists it.
    /// </summary>
    public class ReleaseDriverInfo
    {
    }

    /// <summary>
    /// The driver library (cab) of the system.
    /// </summary>
    public class DriverPackage
    {
        public string Path { get; set; }
    }

    /// <summary>
    /// An update package of the former engine.
    /// </summary>
    public class TorritixUpdatePackage
    {
    }

    /// <summary>
    /// Progress of the former engine's install.
    /// </summary>
    public class UpdatesProgress
    {
    }

    /// <summary>
    /// The former engine's inventory collector update, reporting to the given callbacks.
    /// </summary>
    public class InventoryComponentUpdate
    {
        private readonly InternalUpdateCompletedCallback _CompletedCallback;
        private readonly InternalUpdateFatalErrorCallback _FatalErrorCallback;

        public InventoryComponentUpdate(InternalUpdateCompletedCallback completedCallback, InternalUpdateFatalErrorCallback fatalErrorCallback)
        {
            _CompletedCallback = completedCallback;
            _FatalErrorCallback = fatalErrorCallback;
        }
    }
}
