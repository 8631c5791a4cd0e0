/*
 * Copies the stored update filter settings into the view model when it is constructed.
 * ConfigureDefaults reads the applicable mode and three groups of flags from
 * Settings.UpdateFilter: recommendation levels, update types and device categories. Each property
 * takes the setting of the same name.
 */
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.RALTARIO.ViewModels.Base;
using Constants = Torritix.Obviria.UserSettings.Configuration.Constants;

namespace Torritix.RALTARIO.ViewModels.Mock
{
    public class UpdateFilterTabViewModel : UpdateFilterTabViewModelBase
    {
        public UpdateFilterTabViewModel()
        {
            // This runs once per instance, so later changes to Settings.UpdateFilter do not reach
            // this object.
            ConfigureDefaults();
        }

        private void ConfigureDefaults()
        {
            // The stored mode is cast to Constants.FilterApplicableModes; an enum cast does no
            // range check, so an undefined number keeps its raw value.
            FilterApplicableMode = (Constants.FilterApplicableModes)Settings.UpdateFilter.FilterApplicableMode;

            // Recommendation levels come first: critical, recommended and optional, each a
            // separate flag.
            IsCriticalUpdatesSelected = Settings.UpdateFilter.RecommendedLevel.IsCriticalUpdatesSelected;
            IsRecommendedUpdatesSelected = Settings.UpdateFilter.RecommendedLevel.IsRecommendedUpdatesSelected;
            IsOptionalUpdatesSelected = Settings.UpdateFilter.RecommendedLevel.IsOptionalUpdatesSelected;

            IsDriverSelected = Settings.UpdateFilter.UpdateType.IsDriverSelected;
            IsApplicationSelected = Settings.UpdateFilter.UpdateType.IsApplicationSelected;
            IsBiosSelected = Settings.UpdateFilter.UpdateType.IsBiosSelected;
            IsFirmwareSelected = Settings.UpdateFilter.UpdateType.IsFirmwareSelected;
            IsUtilitySelected = Settings.UpdateFilter.UpdateType.IsUtilitySelected;
            IsUpdateTypeOtherSelected = Settings.UpdateFilter.UpdateType.IsUpdateTypeOtherSelected;

            // Device categories, like the update types above, include an Other flag for anything
            // outside the named groups.
            IsAudioSelected = Settings.UpdateFilter.DeviceCategory.IsAudioSelected;
            IsChipsetSelected = Settings.UpdateFilter.DeviceCategory.IsChipsetSelected;
            IsInputSelected = Settings.UpdateFilter.DeviceCategory.IsInputSelected;
            IsNetworkSelected = Settings.UpdateFilter.DeviceCategory.IsNetworkSelected;
            IsStorageSelected = Settings.UpdateFilter.DeviceCategory.IsStorageSelected;
            IsVideoSelected = Settings.UpdateFilter.DeviceCategory.IsVideoSelected;
            IsDeviceCategoryOtherSelected = Settings.UpdateFilter.DeviceCategory.IsDeviceCategoryOtherSelected;
        }

    }
}
