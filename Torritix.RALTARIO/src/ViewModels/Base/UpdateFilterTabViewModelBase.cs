using System;
using System.Windows;
using System.Windows.Input;
using Torritix.Clarity.Controls;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.Obviria.UserSettings.Configuration.Constants;
using Torritix.Obviria.UserSettings.Configuration;

namespace Torritix.RALTARIO.ViewModels.Base
{
	/// <summary>
	/// Holds the user's update filter choices: filter mode, recommendation level, update type and
	/// device category, one bool per checkbox.
	/// </summary>
	public class UpdateFilterTabViewModelBase : ViewModel, IUpdateFilterTabViewModel, IUpdateFilterRecommendationLevel, IUpdateFilterUpdateType, IUpdateFilterDeviceCategory
	{
		DelegateCommand<FilterApplicableModes> _filterApplicableModeCommand;
		private FilterApplicableModes _filterApplicableMode;
		bool _isCriticalUpdatesSelected;
		bool _isRecommendedUpdatesSelected;
		bool _isOptionalUpdatesSelected;
		bool _isDriverSelected;
		bool _isApplicationSelected;
		bool _isBiosSelected;
		bool _isFirmwareSelected;
		bool _isUtilitySelected;
		bool _isUpdateTypeOtherSelected;
		bool _isAudioSelected;
		bool _isChipsetSelected;
		bool _isInputSelected;
		bool _isNetworkSelected;
		bool _isStorageSelected;
		bool _isVideoSelected;
		bool _isDeviceCategoryOtherSelected;
		private bool _mandatoryFilterTextIsVisible;

		#region Filter Applicable Mode selected

		/// <summary>
		/// Filter applicable modes
		/// </summary>
		public FilterApplicableModes FilterApplicableMode
		{
			get { return this._filterApplicableMode; }
			set { this.SetProperty(ref this._filterApplicableMode, value); }
		}

		/// <summary>
		/// Is Filter Applicable Mode enabled
		/// </summary>
		public bool IsFilterApplicableModeEnabled
		{
			get
			{
				// Every Enabled property returns Common.IsControlEnabled(), so all filter controls
				// are enabled or disabled together.
				return Common.IsControlEnabled();
			}
		}

		/// <summary>
		/// Filter Applicable Mode Command
		/// </summary>
		public ICommand FilterApplicableModeCommand
		{
			get
			{
				// The command is created lazily on first read and the same instance is reused
				// afterwards.
				if (_filterApplicableModeCommand == null)
				{
					_filterApplicableModeCommand = new DelegateCommand<FilterApplicableModes>(FilterApplicableModeChanged);
				}
				return _filterApplicableModeCommand;
			}
		}

		private void FilterApplicableModeChanged(FilterApplicableModes mode)
		{
			// Assigning only when the mode differs avoids setting the property to the value it
			// already holds.
			if (mode != FilterApplicableMode)
			{
				this.FilterApplicableMode = mode;
			}
		}

		#endregion Filter Applicable Mode selected

		#region Recommendations Level selected
		/// <summary>
		/// Is Critical Updates Enabled
		/// </summary>
		public bool IsCriticalUpdatesEnabled
		{
			get
			{
				return Common.IsControlEnabled();
			}
		}

		/// <summary>
		/// Is Recommended Updates Enabled
		/// </summary>
		public bool IsRecommendedUpdatesEnabled
		{
			get
			{
				return Common.IsControlEnabled();
			}
		}

		/// <summary>
		/// Is Optional Updates Enabled
		/// </summary>
		public bool IsOptionalUpdatesEnabled
		{
			get
			{
				return Common.IsControlEnabled();
			}
		}

		/// <summary>
		/// Is Critical Updates Selected
		/// </summary>
		public bool IsCriticalUpdatesSelected
		{
			// Setters go through SetProperty so bound views get change notification.
			set
			{
				SetProperty(ref _isCriticalUpdatesSelected, value);
			}

			get
			{
				return _isCriticalUpdatesSelected;
			}

		}

		/// <summary>
		/// Is Recommended Updates Selected
		/// </summary>
		public bool IsRecommendedUpdatesSelected
		{
			set
			{
				SetProperty(ref _isRecommendedUpdatesSelected, value);
			}

			get
			{
				return _isRecommendedUpdatesSelected;
			}

		}

		/// <summary>
		/// Is Optional Updates Selected
		/// </summary>
		public bool IsOptionalUpdatesSelected
		{
			set
			{
				SetProperty(ref _isOptionalUpdatesSelected, value);
			}

			get
			{
				return _isOptionalUpdatesSelected;
			}

		}

		#endregion

		#region Update Type Selected

		/// <summary>
		/// Is Driver Selected Enabled
		/// </summary>
		public bool IsDriverSelectedEnabled
		{
			get
			{
				return Common.IsControlEnabled();
			}
		}

		/// <summary>
		/// Is Application Selected Enabled
		/// </summary>
		public bool IsApplicationSelectedEnabled
		{
			get
			{
				return Common.IsControlEnabled();
			}
		}

		/// <summary>
		/// Is Bios Selected Enabled
		/// </summary>
		public bool IsBiosSelectedEnabled
		{
			get
			{
				return Common.IsControlEnabled();
			}
		}

		/// <summary>
		/// Is Firmware Selected Enabled
		/// </summary>
		public bool IsFirmwareSelectedEnabled
		{
			get
			{
				return Common.IsControlEnabled();
			}
		}

		/// <summary>
		/// Is Utility Selected Enabled
		/// </summary>
		public bool IsUtilitySelectedEnabled
		{
			get
			{
				return Common.IsControlEnabled();
			}
		}

		/// <summary>
		/// Is Update Type Other Selected Enabled
		/// </summary>
		public bool IsUpdateTypeOtherSelectedEnabled
		{
			get
			{
				return Common.IsControlEnabled();
			}
		}

		/// <summary>
		/// Is Driver Selected
		/// </summary>
		public bool IsDriverSelected
		{
			set
			{
				SetProperty(ref _isDriverSelected, value);
			}

			get
			{
				return _isDriverSelected;
			}
		}

		/// <summary>
		/// Is Application Selected
		/// </summary>
		public bool IsApplicationSelected
		{
			set
			{
				SetProperty(ref _isApplicationSelected, value);
			}

			get
			{
				return _isApplicationSelected;
			}
		}

		/// <summary>
		/// Is Bios Selected
		/// </summary>
		public bool IsBiosSelected
		{
			set
			{
				SetProperty(ref _isBiosSelected, value);
			}

			get
			{
				return _isBiosSelected;
			}
		}

		/// <summary>
		/// Is Firmware Selected
		/// </summary>
		public bool IsFirmwareSelected
		{
			set
			{
				SetProperty(ref _isFirmwareSelected, value);
			}

			get
			{
				return _isFirmwareSelected;
			}
		}

		/// <summary>
		/// Is Utility Selected
		/// </summary>
		public bool IsUtilitySelected
		{
			set
			{
				SetProperty(ref _isUtilitySelected, value);
			}

			get
			{
				return _isUtilitySelected;
			}
		}

		/// <summary>
		/// Is Update Type Other Selected
		/// </summary>
		public bool IsUpdateTypeOtherSelected
		{
			set
			{
				SetProperty(ref _isUpdateTypeOtherSelected, value);
			}

			get
			{
				return _isUpdateTypeOtherSelected;
			}
		}

		#endregion

		#region Device Category Selected

		/// <summary>
		/// Is Audio Selected Enabled
		/// </summary>
		public bool IsAudioSelectedEnabled
		{
			get
			{
				return Common.IsControlEnabled();
			}
		}

		/// <summary>
		/// Is Chipset Selected Enabled
		/// </summary>
		public bool IsChipsetSelectedEnabled
		{
			get
			{
				return Common.IsControlEnabled();
			}
		}

		/// <summary>
		/// Is Input Selected Enabled
		/// </summary>
		public bool IsInputSelectedEnabled
		{
			get
			{
				return Common.IsControlEnabled();
			}
		}

		/// <summary>
		/// Is Network Selected Enabled
		/// </summary>
		public bool IsNetworkSelectedEnabled
		{
			get
			{
				return Common.IsControlEnabled();
			}
		}

		/// <summary>
		/// Is Storage Selected Enabled
		/// </summary>
		public bool IsStorageSelectedEnabled
		{
			get
			{
				return Common.IsControlEnabled();
			}
		}

		/// <summary>
		/// Is Video Selected Enabled
		/// </summary>
		public bool IsVideoSelectedEnabled
		{
			get
			{
				return Common.IsControlEnabled();
			}
		}

		/// <summary>
		/// Is Device Category Other Selected Enabled
		/// </summary>
		public bool IsDeviceCategoryOtherSelectedEnabled
		{
			get
			{
				return Common.IsControlEnabled();
			}
		}

		/// <summary>
		/// Is Audio Selected
		/// </summary>
		public bool IsAudioSelected
		{
			set
			{
				SetProperty(ref _isAudioSelected, value);
			}

			get
			{
				return _isAudioSelected;
			}
		}

		/// <summary>
		/// Is Chipset Selected
		/// </summary>
		public bool IsChipsetSelected
		{
			set
			{
				SetProperty(ref _isChipsetSelected, value);
			}

			get
			{
				return _isChipsetSelected;
			}
		}

		/// <summary>
		/// Is Input Selected
		/// </summary>
		public bool IsInputSelected
		{
			set
			{
				SetProperty(ref _isInputSelected, value);
			}

			get
			{
				return _isInputSelected;
			}
		}

		/// <summary>
		/// Is Network Selected
		/// </summary>
		public bool IsNetworkSelected
		{
			set
			{
				SetProperty(ref _isNetworkSelected, value);
			}

			get
			{
				return _isNetworkSelected;
			}
		}

		/// <summary>
		/// Is Storage Selected
		/// </summary>
		public bool IsStorageSelected
		{
			set
			{
				SetProperty(ref _isStorageSelected, value);
			}

			get
			{
				return _isStorageSelected;
			}
		}

		/// <summary>
		/// Is Video Selected
		/// </summary>
		public bool IsVideoSelected
		{
			set
			{
				SetProperty(ref _isVideoSelected, value);
			}

			get
			{
				return _isVideoSelected;
			}
		}

		/// <summary>
		/// Is Device Category Other Selected
		/// </summary>
		public bool IsDeviceCategoryOtherSelected
		{
			set
			{
				SetProperty(ref _isDeviceCategoryOtherSelected, value);
			}

			get
			{
				return _isDeviceCategoryOtherSelected;
			}
		}

		#endregion

		#region Mandatory Filter Text
		/// <summary>
		/// Bound visibility flag for the mandatory filter text; this class only stores it and never
		/// sets it after construction.
		/// </summary>
		public bool MandatoryFilterTextIsVisible
		{
			set
			{
				SetProperty(ref _mandatoryFilterTextIsVisible, value);
			}

			get
			{
				return _mandatoryFilterTextIsVisible;
			}
		}
		#endregion

		public UpdateFilterTabViewModelBase()
		{
			// The constructor seeds every filter from Settings.UpdateFilter, so a new instance
			// always starts from the stored filter state rather than from defaults.
			this.FilterApplicableMode = (FilterApplicableModes)Settings.UpdateFilter.FilterApplicableMode;
			this.IsCriticalUpdatesSelected = (bool)Settings.UpdateFilter.RecommendedLevel.IsCriticalUpdatesSelected;
			this.IsRecommendedUpdatesSelected = (bool)Settings.UpdateFilter.RecommendedLevel.IsRecommendedUpdatesSelected;
			this.IsOptionalUpdatesSelected = (bool)Settings.UpdateFilter.RecommendedLevel.IsOptionalUpdatesSelected;
			this.IsDriverSelected = (bool)Settings.UpdateFilter.UpdateType.IsDriverSelected;
			this.IsApplicationSelected = (bool)Settings.UpdateFilter.UpdateType.IsApplicationSelected;
			this.IsBiosSelected = (bool)Settings.UpdateFilter.UpdateType.IsBiosSelected;
			this.IsFirmwareSelected = (bool)Settings.UpdateFilter.UpdateType.IsFirmwareSelected;
			this.IsUtilitySelected = (bool)Settings.UpdateFilter.UpdateType.IsUtilitySelected;
			this.IsUpdateTypeOtherSelected = (bool)Settings.UpdateFilter.UpdateType.IsUpdateTypeOtherSelected;
			this.IsAudioSelected = (bool)Settings.UpdateFilter.DeviceCategory.IsAudioSelected;
			this.IsChipsetSelected = (bool)Settings.UpdateFilter.DeviceCategory.IsChipsetSelected;
			this.IsInputSelected = (bool)Settings.UpdateFilter.DeviceCategory.IsInputSelected;
			this.IsNetworkSelected = (bool)Settings.UpdateFilter.DeviceCategory.IsNetworkSelected;
			this.IsStorageSelected = (bool)Settings.UpdateFilter.DeviceCategory.IsStorageSelected;
			this.IsVideoSelected = (bool)Settings.UpdateFilter.DeviceCategory.IsVideoSelected;
			this.IsDeviceCategoryOtherSelected = (bool)Settings.UpdateFilter.DeviceCategory.IsDeviceCategoryOtherSelected;
		}
	}
}
