using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Torritix.GUI.Core.Converters
{
    /// <summary>
    /// MultiValue Converter for Boolean left values
    /// All left values need to be true to set the return value to True otherwise it is false
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class AllAreTrueToVisibilityMultiConverter : MarkupExtension, IMultiValueConverter
    {
        /// <summary>
        /// Defaults to Visible for true and Collapsed for false; both can be overridden in XAML.
        /// </summary>
        public AllAreTrueToVisibilityMultiConverter()
        {
            ValueTrueResult = Visibility.Visible;
            ValueFalseResult = Visibility.Collapsed;
        }

        /// <summary>
        /// The true result to show as visibility
        /// </summary>
        public Visibility ValueTrueResult { get; set; }

        /// <summary>
        /// The false result to show as visibility
        /// </summary>
        public Visibility ValueFalseResult { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // With no bool values the result stays false, so e.g. an all-unset binding shows
            // ValueFalseResult.
            var result = false;
            try
            {
                if (values != null && values.Length > 0)
                {
                    foreach (var value in values)
                    {
                        if (value is bool)
                        {
                            // If value is false then set the result to false
                            if (!((bool)value))
                            {
                                result = false;
                                break;
                            }
                            // the value is true so set the boolean to true
                            result = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Set the result to false if there's an exception to be sure
                result = false;
            }
            // Lets convert the result to a visibility value
            var visibilityResult = result ? ValueTrueResult : ValueFalseResult;
            return visibilityResult;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// This will return itself
        /// </summary>
        /// <param name="serviceProvider">serviceProvider</param>
        /// <returns>itself</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
