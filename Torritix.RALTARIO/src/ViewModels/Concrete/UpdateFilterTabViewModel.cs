/*
 * Starts the update filter tab from saved settings. The constructor copies the stored applicable
 * mode and the recommendation-level, update-type and device-category selections into the view
 * model's properties, so the tab opens with the last saved choices. Unlike the sealed sibling view
 * models, this class can be subclassed.
 */
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.UserSettings.Configuration.Constants;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public class UpdateFilterTabViewModel : UpdateFilterTabViewModelBase
    {
        public UpdateFilterTabViewModel()
        {
            // Running this at construction means the properties reflect the saved settings before
            // any binding reads them. Calling it again later would overwrite unsaved edits.
            ConfigureDefaults();
        }

        private void ConfigureDefaults()
        {
            // The stored value is cast to FilterApplicableModes without a range check, so an
            // undefined stored number gives an undefined enum value rather than an exception.
            FilterApplicableMode = (FilterApplicableModes)Settings.UpdateFilter.FilterApplicableMode;
            IsCriticalUpdatesSelected = Settings.UpdateFilter.RecommendedLevel.IsCriticalUpdatesSelected;
            IsRecommendedUpdatesSelected = Settings.UpdateFilter.RecommendedLevel.IsRecommendedUpdatesSelected;
            IsOptionalUpdatesSelected = Settings.UpdateFilter.RecommendedLevel.IsOptionalUpdatesSelected;
            IsDriverSelected = Settings.UpdateFilter.UpdateType.IsDriverSelected;
            IsApplicationSelected = Settings.UpdateFilter.UpdateType.IsApplicationSelected;
            IsBiosSelected = Settings.UpdateFilter.UpdateType.IsBiosSelected;
            IsFirmwareSelected = Settings.UpdateFilter.UpdateType.IsFirmwareSelected;
            IsUtilitySelected = Settings.UpdateFilter.UpdateType.IsUtilitySelected;
            IsUpdateTypeOtherSelected = Settings.UpdateFilter.UpdateType.IsUpdateTypeOtherSelected;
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
