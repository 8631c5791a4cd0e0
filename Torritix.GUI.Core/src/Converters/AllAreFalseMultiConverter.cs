using System;
using System.Globalization;
using System.Windows.Data;

namespace Torritix.GUI.Core.Converters
{
    /// <summary>
    /// Non-bool values are skipped; true only when at least one bool is present and all are false,
    /// e.g. {false, "x"} gives true and {} gives false.
    /// </summary>
    public class AllAreFalseMultiConverter : IMultiValueConverter
    {
        #region IMultiValueConverter

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var result = false;
            try
            {
                if (values != null && values.Length > 0)
                {
                    foreach (var value in values)
                    {
                        if (value is bool)
                        {
                            // If value is true then set the result to false and get out
                            if (((bool)value))
                            {
                                result = false;
                                break;
                            }
                            // the value is false so set the boolean to true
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

            return result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
