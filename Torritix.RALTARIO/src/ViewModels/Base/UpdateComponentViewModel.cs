using Torritix.Clarity.MVVM;
using Torritix.GUI.Core.Constants;
using Torritix.RALTARIO.ViewModels.Extensions;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// One applicable update in the update view, with the rules that decide whether it may be
    /// installed on this machine as it is now. The machine's state is shared by all items
    /// (statics that UpdateViewModelBase sets before it refreshes the lists).
    /// </summary>
    public class UpdateComponentViewModel : ViewModel
    {
        private bool _isSelected;

        public UpdateComponentViewModel(ComponentInfo info)
        {
            Info = info;
        }

        public static bool IsDockSelected { get; set; }

        public static bool IsPowerAdapterConnected { get; set; }

        public static bool IsBitLockerOperationInProgress { get; set; }

        public static bool IsBitLockerEnabled { get; set; }

        public static bool IsAutomaticallySuspendBitLockerEnabled { get; set; }

        public ComponentInfo Info { get; }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        /// <summary>
        /// BIOS and firmware updates must not run on battery.
        /// </summary>
        public bool RequiresPowerAdapter
        {
            get { return Info.UpdateType == ComponentUpdateType.Bios || Info.UpdateType == ComponentUpdateType.Firmware; }
        }

        /// <summary>
        /// A BIOS update changes what BitLocker measures, so BitLocker must be suspended for it.
        /// </summary>
        public bool AffectsBitLocker
        {
            get { return Info.UpdateType == ComponentUpdateType.Bios; }
        }

        /// <summary>
        /// The update must be installed, and the machine restarted, before the others.
        /// </summary>
        public bool IsPrerequisite
        {
            get { return Info.RequiresRebootToContinue; }
        }

        public bool HasDependency
        {
            get { return Info.HasDependency; }
        }

        public bool IsDependency
        {
            get { return Info.IsDependency; }
        }

        /// <summary>
        /// False when the update needs the power adapter and none is connected, or affects
        /// BitLocker while BitLocker is busy, or is on and will not be suspended automatically.
        /// </summary>
        public bool IsInstallAllowedDockUpdates
        {
            get
            {
                if (RequiresPowerAdapter && !IsPowerAdapterConnected)
                {
                    return false;
                }
                if (AffectsBitLocker && (IsBitLockerOperationInProgress || (IsBitLockerEnabled && !IsAutomaticallySuspendBitLockerEnabled)))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// The item can be chosen: installing it is allowed, and a dock update only while the dock
        /// is selected.
        /// </summary>
        public bool IsUpdateEnabled
        {
            get { return IsInstallAllowedDockUpdates && (!Info.IsDockUpdate || IsDockSelected); }
        }
    }
}
