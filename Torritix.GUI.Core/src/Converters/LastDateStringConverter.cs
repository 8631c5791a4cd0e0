/*
 * Shows a DateTime as a short time followed by the localToday resource text when it falls on the
 * current local day, or by its short date otherwise. DateTime.MinValue becomes localNever and
 * DateTime.MaxValue becomes localUnavailable.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Torritix.GUI.Core.Converters
{
    [ValueConversion(typeof(DateTime), typeof(string))]
    public class LastDateStringConverter : IValueConverter
    {
        #region IValueConverter
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var result = String.Empty;

            try
            {
                // A null or non-DateTime value, or a missing resource, throws inside the try and
                // leaves the empty string.
                var dt = (DateTime)value;
                if (dt == DateTime.MinValue)
                {
                    result = (string)Application.Current.FindResource("localNever");
                }
                else
                {
                    if (dt == DateTime.MaxValue)
                    {
                        result = (string)Application.Current.FindResource("localUnavailable");
                    }
                    else
                    {
                        // Only the date parts are compared, so any time on the current day counts
                        // as today. DateTime.Now is read at conversion time, so a shown value
                        // changes after midnight only when the binding converts again.
                        if (dt.Date == DateTime.Now.Date)
                        {
                            result = String.Format("{0} {1}", dt.ToShortTimeString(),
                                Application.Current.FindResource("localToday"));
                        }
                        else
                        {
                            result = String.Format("{0} {1}", dt.ToShortTimeString(), dt.ToShortDateString());
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Nothing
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
