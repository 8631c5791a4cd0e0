using Torritix.App.Core.Configuration;
using Torritix.RALTARIO.ViewModels.Interface;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    /// <summary>
    /// Rules shared by the settings view models.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// Settings can be changed by an administrator while they are not locked (the command
        /// line's /configure -lockSettings).
        /// </summary>
        public static bool IsControlEnabled()
        {
            return App.IsAdmin && !DCUCfg.LockSettings;
        }

        /// <summary>
        /// True when each filter group (urgency, update type, device category) has a choice;
        /// otherwise no update can pass, as UpdateFilters.GetFilterExpression also says (null).
        /// </summary>
        public static bool IsFiltersApplied(IUpdateFilterTabViewModel filter)
        {
            bool isUrgencySelected = filter.IsCriticalUpdatesSelected || filter.IsRecommendedUpdatesSelected || filter.IsOptionalUpdatesSelected;
            bool isTypeSelected = filter.IsBiosSelected || filter.IsDriverSelected || filter.IsApplicationSelected ||
                filter.IsFirmwareSelected || filter.IsUtilitySelected || filter.IsUpdateTypeOtherSelected;
            bool isCategorySelected = filter.IsAudioSelected || filter.IsChipsetSelected || filter.IsInputSelected || filter.IsNetworkSelected ||
                filter.IsStorageSelected || filter.IsVideoSelected || filter.IsDeviceCategoryOtherSelected;
            return isUrgencySelected && isTypeSelected && isCategorySelected;
        }
    }
}
