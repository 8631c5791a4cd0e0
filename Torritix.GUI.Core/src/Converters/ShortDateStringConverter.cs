/*
 * Parses a string with DateTime.Parse and shows it as a short date. A null, non-string or
 * unparsable value gives an empty string, and ConvertBack passes the text back unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Torritix.GUI.Core.Converters
{
    [ValueConversion(typeof(string), typeof(string))]
    public class ShortDateStringConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var s = value as string;
            try
            {
                // Parsing uses the thread's current culture.
                var actualDate = DateTime.Parse(s);
                return actualDate.ToShortDateString();
            }
            catch
            {
                return String.Empty;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
