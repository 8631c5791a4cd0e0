using System;
using System.Globalization;
using System.Windows.Data;
using Torritix.RALTARIO.ViewModels.Extensions;

namespace Torritix.RALTARIO.Converters
{
    /// <summary>
    /// Converts a <see cref="UpdateResult"/> object to formatted text.
    /// </summary>
    [ValueConversion(typeof(UpdateResult), typeof(string))]
    public class UpdateResultsToTextConverter : IValueConverter
    {
        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Stays empty for a null or non-UpdateResult value, so nothing is shown.
            string retVal = string.Empty;

            UpdateResult result = value as UpdateResult;

            if (result != null)
            {
                // Update scans
                if (result.Succeeded == 0 && 
	                result.Total == 0)
                {
                    // With nothing succeeded and nothing attempted, the text comes only from the
                    // restart flag, and the counts are not shown.
                    if (result.IsRestartRequired)
                    {
                        return (string)App.Current.FindResource("localSystemRebootMessage");
                    }
                    else
	                {
                        return (string)App.Current.FindResource("localSystemUpdatesApplied");
	                }
                }
                
                // Standard updates installed case
                retVal += string.Format((string)App.Current.FindResource("localUpdateResultSuccessFormat"), result.Succeeded, result.Total);
                // The reboot notice is padded with spaces so it sits apart from the success text
                // on the same line.
                if (result.IsRestartRequired)
                {
                    retVal += string.Format(" {0} ", App.Current.FindResource("localUpdateResultRebootRequired"));
                }

                // The failure count goes on its own line and is added only when AllSuccessful is
                // false.
                if (!result.AllSuccessful)
                {
                    retVal += Environment.NewLine;
                    retVal += string.Format((string)App.Current.FindResource("localUpdateResultFailedFormat"), result.Failed);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Converts a value back; not supported.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
