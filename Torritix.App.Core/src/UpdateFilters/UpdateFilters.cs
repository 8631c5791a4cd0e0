using System;
using System.Linq;
using System.Linq.Expressions;
using Torritix.Obviria.FrameworkCore.ObjectExtension;
using Torritix.Obviria.Update;
using Torritix.Obviria.UserSettings.Configuration;

namespace Torritix.App.Core.UpdateFilters
{
    public static class UpdateFilters
    {
        /// <summary>
        /// The filter that the stored settings select: any selected type, and any selected
        /// severity, and any selected category. Null when a group has nothing selected.
        /// </summary>
        public static Expression<Predicate<SoftwareComponentFilter>> GetFilterExpression()
        {
            var types = AnyOf(
                (Settings.UpdateFilter.UpdateType.IsApplicationSelected, Filters.AppComponentType),
                (Settings.UpdateFilter.UpdateType.IsBiosSelected, Filters.BiosComponentType),
                (Settings.UpdateFilter.UpdateType.IsDriverSelected, Filters.DriverComponentType),
                (Settings.UpdateFilter.UpdateType.IsFirmwareSelected, Filters.FirmwareComponentType),
                (Settings.UpdateFilter.UpdateType.IsUtilitySelected, Filters.UtilityComponentType),
                (Settings.UpdateFilter.UpdateType.IsUpdateTypeOtherSelected, Filters.OtherComponentTypes));
            var severities = AnyOf(
                (Settings.UpdateFilter.RecommendedLevel.IsCriticalUpdatesSelected, Filters.CriticalCriticality),
                (Settings.UpdateFilter.RecommendedLevel.IsRecommendedUpdatesSelected, Filters.RecommendedCriticality),
                (Settings.UpdateFilter.RecommendedLevel.IsOptionalUpdatesSelected, Filters.OptionalCriticality));
            var categories = AnyOf(
                (Settings.UpdateFilter.DeviceCategory.IsAudioSelected, Filters.AudioCategory),
                (Settings.UpdateFilter.DeviceCategory.IsChipsetSelected, Filters.ChipSetCategory),
                (Settings.UpdateFilter.DeviceCategory.IsInputSelected, Filters.InputCategory),
                (Settings.UpdateFilter.DeviceCategory.IsNetworkSelected, Filters.NetworkCategory),
                (Settings.UpdateFilter.DeviceCategory.IsStorageSelected, Filters.StorageCategory),
                (Settings.UpdateFilter.DeviceCategory.IsVideoSelected, Filters.VideoCategory),
                (Settings.UpdateFilter.DeviceCategory.IsDeviceCategoryOtherSelected, Filters.OtherCategories));

            return types == null || severities == null || categories == null
                ? null
                : ExpressionOperator.And(ExpressionOperator.And(types, severities), categories);
        }

        private static Expression<Predicate<SoftwareComponentFilter>> AnyOf(params (bool selected, Expression<Predicate<SoftwareComponentFilter>> filter)[] choices)
        {
            return choices.Where(choice => choice.selected).Select(choice => choice.filter).Aggregate((Expression<Predicate<SoftwareComponentFilter>>)null,
                (combined, filter) => combined == null ? filter : ExpressionOperator.Or(combined, filter));
        }
    }
}
