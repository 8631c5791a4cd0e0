using System;
using System.Globalization;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Converts stored or imported values (mostly strings) to the type a setting is declared with.
    /// </summary>
    public static class ConvertEx
    {
        /// <summary>
        /// Converts the value to the given type: enums by name or number, Nullable through its
        /// underlying type, TimeSpan from text, the rest through Convert with the invariant culture.
        /// null stays null.
        /// </summary>
        public static object ChangeType(object value, Type conversionType)
        {
            if (value == null || conversionType.IsInstanceOfType(value))
            {
                return value;
            }
            Type underlyingType = Nullable.GetUnderlyingType(conversionType);
            if (underlyingType != null)
            {
                return ChangeType(value, underlyingType);
            }
            if (conversionType.IsEnum)
            {
                return value is string text ? Enum.Parse(conversionType, text) : Enum.ToObject(conversionType, value);
            }
            if (conversionType == typeof(TimeSpan) && value is string span)
            {
                return TimeSpan.Parse(span, CultureInfo.InvariantCulture);
            }
            return Convert.ChangeType(value, conversionType, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A TimeSpan as the settings are stored and exported, which TimeSpan.Parse reads back: days,
        /// then hh:mm:ss with seven fractional digits, led by a minus when negative, for example
        /// -1.02:03:04.5000000.
        /// </summary>
        public static string ToText(TimeSpan span)
        {
            return (span < TimeSpan.Zero ? "-" : "") + span.ToString("d\\.hh\\:mm\\:ss\\.fffffff");
        }
    }
}
