/*
 * Checks how UpdateComponentViewModel turns a component's type code and criticality into an update
 * type and urgency, and how static machine-state flags decide whether an update may be installed.
 * The test flips these shared flags step by step, so each assertion depends on the flags set
 * before it.
 */
using Torritix.GUI.Core.Constants;
using Torritix.Obviria.DataModel;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.RALTARIO.ViewModels.Extensions;
using Xunit;

namespace TorritixCommandUpdate.Tests
{
    public class UpdateComponentViewModelTests
    {
        private static UpdateComponentViewModel Update(string typeCode, bool isDockUpdate)
        {
            var component = new SoftwareComponent
            {
                ComponentType = new ComponentValue { Value = typeCode },
                Criticality = new ComponentValue { Display = (CDataString)"Critical", Value = "2" }
            };
            // Only this flag and the type code differ between the BIOS and dock-driver cases.
            return new UpdateComponentViewModel(new ComponentInfo(component) { IsDockUpdate = isDockUpdate });
        }

        [Fact]
        public void InstallIsAllowedOnlyWhenTheMachineCanTakeTheUpdate()
        {
            var bios = Update("BIOS", false);
            var dockDriver = Update("DRVR", true);
            Assert.Equal(ComponentUpdateType.Bios, bios.Info.UpdateType);
            Assert.Equal(ComponentUrgencyType.Critical, bios.Info.Urgency);

            // With no power adapter and no dock selected, neither update is enabled.
            UpdateComponentViewModel.IsPowerAdapterConnected = false;
            UpdateComponentViewModel.IsBitLockerEnabled = false;
            UpdateComponentViewModel.IsBitLockerOperationInProgress = false;
            UpdateComponentViewModel.IsDockSelected = false;
            Assert.False(bios.IsUpdateEnabled);
            Assert.False(dockDriver.IsUpdateEnabled);

            // Connecting power and selecting the dock enables both while BitLocker is still off.
            UpdateComponentViewModel.IsPowerAdapterConnected = true;
            UpdateComponentViewModel.IsDockSelected = true;
            Assert.True(bios.IsUpdateEnabled);
            Assert.True(dockDriver.IsUpdateEnabled);

            // Once BitLocker is on, the BIOS update is allowed only after automatic suspension is
            // also turned on.
            UpdateComponentViewModel.IsBitLockerEnabled = true;
            UpdateComponentViewModel.IsAutomaticallySuspendBitLockerEnabled = false;
            Assert.False(bios.IsInstallAllowedDockUpdates);
            UpdateComponentViewModel.IsAutomaticallySuspendBitLockerEnabled = true;
            Assert.True(bios.IsInstallAllowedDockUpdates);
            Assert.True(dockDriver.IsInstallAllowedDockUpdates);
        }
    }
}
