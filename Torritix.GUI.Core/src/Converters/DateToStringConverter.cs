/*
 * Shows a DateTime binding value as the long date of the current culture. DateTime.MinValue is
 * shown as the localNever resource text and DateTime.MaxValue as localUnknown.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Torritix.GUI.Core.Converters
{
    [ValueConversion(typeof(DateTime), typeof(string))]
    public class DateToStringConverter : IValueConverter
    {
        #region IValueConverter
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = string.Empty;

            try
            {
                // A null or non-DateTime value makes this cast throw, and the result stays an
                // empty string. A missing resource for either sentinel also ends in an empty
                // string.
                var dt = (DateTime)value;
                if (dt == DateTime.MinValue)
                {
                    result = (string)Application.Current.FindResource("localNever");
                }
                else
                {
                    if (dt == DateTime.MaxValue)
                    {
                        result = (string)Application.Current.FindResource("localUnknown");
                    }
                    else
                    {
                        // ToLongDateString uses the thread's current culture, not the culture
                        // argument.
                        result = dt.ToLongDateString();
                    }
                }
            }
            catch (Exception)
            {
                // Ignore, use string empty default
            }

            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
