/*
 * Formats a byte count given as a string into a localized size text. The count is divided by 1024
 * into kilobytes, then megabytes, then gigabytes, stopping at the first unit whose value is at
 * most 999.9. The number is then passed to the format string found under that unit's resource key.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Torritix.GUI.Core.Converters
{
    [ValueConversion(typeof(string), typeof(string))]
    public class ByteSizeConverter : MarkupExtension, IValueConverter
    {
        public ByteSizeConverter()
        {
            DefaultStringResource = "localByteFormat";
        }

        public string DefaultStringResource { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Set default value
            var result = string.Format((string)Application.Current.FindResource(DefaultStringResource), 0);
            var valueString = value as string;
            if (valueString != null)
            {
                try
                {
                    var byteValue = 0.0000;
                    // Empty, unparsable, zero or negative input skips all scaling and keeps the
                    // default text, which is the DefaultStringResource format filled with 0.
                    // TryParse here uses the thread's current culture, not the culture argument of
                    // Convert.
                    if (valueString.Length > 0 &&
                        Double.TryParse(valueString, out byteValue) &&
                        byteValue > 0)
                    {
                        // Convert byte-oriented value to a kilobytes as that's the smallest unit at which we'll ship.
                        byteValue /= 1024.0;
                        // With 999.9 as the cutoff, 1536 bytes stays here as 1.5 kilobytes.
                        // 1,024,000 bytes is 1000 kilobytes, so it goes on to megabytes and shows
                        // as about 0.98.
                        if (byteValue <= 999.9)
                        {
                            result = string.Format((string)Application.Current.FindResource("localKilobyteFormat"),
                                byteValue);
                        }
                        else
                        {
                            // Convert kilobytes to a megabytes
                            byteValue /= 1024.0;
                            if (byteValue <= 999.9)
                            {
                                result = string.Format((string)Application.Current.FindResource("localMegabyteFormat"),
                                    byteValue);
                            }
                            else
                            {
                                // Convert megabytes to gigabytes.
                                byteValue /= 1024.0;
                                // Gigabytes is the last unit, so larger counts stay in it; for
                                // example, 2^41 bytes comes out as 2048.
                                result = string.Format((string)Application.Current.FindResource("localGigabyteFormat"),
                                    byteValue);
                            }
                        }
                    }
                }
                catch
                {
                    // Reached when a unit resource is missing, is not a string, or is not a format
                    // string that the value fits.
                    result = (string)Application.Current.FindResource("localUnknown");
                }
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
