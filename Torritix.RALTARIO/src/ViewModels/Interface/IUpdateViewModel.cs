using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;
using Torritix.Obviria.Update;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.GUI.Core.Constants;

namespace Torritix.RALTARIO.ViewModels.Interface
{
	public interface IUpdateViewModel : IViewModel, INotifyPropertyChanged
	{
		/// <summary>
		/// Sets up lists and state before the view shows.
		/// </summary>
		void Initialize();

		bool AdvancedDriverRestoreIsEnabled { get; }

		string ProgressText { get; }

		string WarningMessage { get; set; }

		string RebootMessage { get; }

		/// <summary>
		/// Updates for a dock, listed apart from the urgency lists.
		/// </summary>
		List<UpdateComponentViewModel> DockList { get; }

		bool DockIsChecked { get; }

		bool DockIsVisible { get; }

		bool DockIsEnabled { get; }

		/// <summary>
		/// Gets a value indicating whether [id alert auto restart this time].
		/// </summary>
		bool AutoRestart { get; }

		/// <summary>
		/// Gets updatesNotification hub message.
		/// </summary>
		string DockSelectedMessage { get; }

		/// <summary>
		/// Gets the no updates message.
		/// </summary>
		string NoUpdatesMessage { get; }

		/// <summary>
		/// Gets the prerequisite message.
		/// </summary>
		string PrerequisiteMessage { get; }

		/// <summary>
		/// Gets the power adapter message.
		/// </summary>
		string PowerAdapterMessage { get; }

		/// <summary>
		/// Gets the peripheral connection message.
		/// </summary>
		string PeripheralConnectionMessage { get; }

		/// <summary>
		/// Gets an indication as to whether the system power adapter is connected.
		/// </summary>
		bool IsSystemPowerAdapterConnected { get; }

		/// <summary>
		/// Gets the updates.
		/// </summary>
		List<UpdateComponentViewModel> AvailableUpdates { get; }

		/// <summary>
		/// Gets the progress is indeterminate.
		/// </summary>
		bool ProgressIsIndeterminate { get; }

		/// <summary>
		/// Gets the Minimum value for the ProgressBar.
		/// </summary>
		double ProgressMinimum { get; }

		/// <summary>
		/// Gets the progress maximum.
		/// </summary>
		double ProgressMaximum { get; }

		/// <summary>
		/// Gets the progress value.
		/// </summary>
		double ProgressValue { get; }

		/// <summary>
		/// Gets a value indicating whether the critical UpdateCategory is visible in the list of available updates.
		/// </summary>
		bool CriticalIsVisible { get; }

		/// <summary>
		/// Gets a value indicating whether the CriticalIsChecked.
		/// </summary>
		bool CriticalIsChecked { get; }

		/// <summary>
		/// Gets a value indicating whether the CriticalIsEnabled.
		/// </summary>
		bool CriticalIsEnabled { get; }

		/// <summary>
		/// Gets the critical list.
		/// </summary>
		List<UpdateComponentViewModel> CriticalList { get; }

		/// <summary>
		/// Gets a value indicating whether the RecommendedIsVisible.
		/// </summary>
		bool RecommendedIsVisible { get; }

		/// <summary>
		/// Gets a value indicating whether the RecommendedIsChecked.
		/// </summary>
		bool RecommendedIsChecked { get; }

		/// <summary>
		/// Gets a value indicating whether the RecommendedIsEnabled.
		/// </summary>
		bool RecommendedIsEnabled { get; }

		/// <summary>
		/// Gets the recommended list.
		/// </summary>
		List<UpdateComponentViewModel> RecommendedList { get; }

		/// <summary>
		/// Gets a value indicating whether the OptionalIsVisible.
		/// </summary>
		bool OptionalIsVisible { get; }

		/// <summary>
		/// Gets a value indicating whether the OptionalIsEnabled.
		/// </summary>
		bool OptionalIsEnabled { get; }

		/// <summary>
		/// Gets the OA auto restart message.
		/// </summary>
		string AutoRestartMessage { get; }

		/// <summary>
		/// Gets a value indicating whether the OptionalIsChecked.
		/// </summary>
		bool OptionalIsChecked { get; }

		/// <summary>
		/// Gets or sets the result display.
		/// </summary>
		UpdateResult UpdateResult { get; set; }

		/// <summary>
		/// Gets the installing status.
		/// </summary>
		string InstallingStatus { get; }

		/// <summary>
		/// Gets or sets an indicator as to what the state of the current object is, or currently performing operation/state of this object.
		/// </summary>
		string State { get; set; }

		/// <summary>
		/// Gets or sets the activity that the UI is currently in.
		/// </summary>
		ActivityState Activity { get; set; }

		/// <summary>
		/// Optional updates, the counterpart to CriticalList and RecommendedList.
		/// </summary>
		List<UpdateComponentViewModel> OptionalList { get; }

		ICommand CheckForUpdatesCommand { get; }

		ICommand AdvancedDriverRestoreCommand { get; }

		ICommand CancelRestoreCommand { get; }

		ICommand RetryDownloadLibraryCommand { get; }

		/// <summary>
		/// Downloads and then installs the selected updates.
		/// </summary>
		ICommand DownloadAndInstallCommand { get; }

		ICommand CancelMaintenanceCommand { get; }

		string BIOSRebootWarning { get; }

		ICommand CustomizeCommand { get; }

		ICommand CustomizeCloseCommand { get; }

		/// <summary>
		/// True when the dock list is both checked and visible.
		/// </summary>
		bool DockCheckedAndVisible { get; }

		/// <summary>
		/// Call after a scan with what it found; modelSupported defaults to true and report to
		/// null.
		/// </summary>
		void DetermineUpdates_Complete(List<ComponentInfo> availableUpdates, bool modelSupported = true, string report = null);

		/// <summary>
		/// Maps service package info into ComponentInfo for display.
		/// </summary>
		List<ComponentInfo> MapComponentInfoList(List<TorritixUpdatePackageInfo> updateComponentList);

		List<TorritixUpdatePackageInfo> UpdatesFromService { get; set; }

		/// <summary>
		/// Builds a filter expression from the current filter settings.
		/// </summary>
		Expression<Predicate<SoftwareComponentFilter>> GetFilterCriteria();

		ICommand SystemRestartCommand { get; }

		/// <summary>
		/// Guards against starting a second update operation.
		/// </summary>
		bool IsUpdateOperationInProgress { get; }

		/// <summary>
		/// Rebuilds lists after the settings change.
		/// </summary>
		void RefreshViewOnSettingsChanges();

		/// <summary>
		/// Gets or sets a value indicating whether [mandatory filter text is visible].
		/// </summary>
		bool MandatoryFilterTextIsVisible { get; set; }
	}
}
