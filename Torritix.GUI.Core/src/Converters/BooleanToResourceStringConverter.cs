/*
 * Turns a bool into one of two localized strings and back. Setting ResourceIdTrueResult or
 * ResourceIdFalseResult looks the id up in the application resources at once and caches the text
 * in the matching field. Convert and ConvertBack then work only from those cached texts, so a
 * resource dictionary merged after the ids are set does not change what is shown.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace Torritix.GUI.Core.Converters
{
    [ValueConversion(typeof(bool), typeof(String))]
    public class BooleanToResourceStringConverter : MarkupExtension, IValueConverter
    {
        private string _resourceIdTrueResult = string.Empty;
        private string _textTrueResult = string.Empty;
        private string _resourceIdFalseResult = string.Empty;
        private string _textFalseResult = string.Empty;

        public BooleanToResourceStringConverter()
        {
            ResourceIdTrueResult = string.Empty;
            ResourceIdFalseResult = string.Empty;
        }

        public string ResourceIdTrueResult
        {
            get { return _resourceIdTrueResult; }
            set
            {
                _resourceIdTrueResult = value;
                // A missing key or a non-string resource leaves the cached text null, and Convert
                // then returns null for that case.
                _textTrueResult = Application.Current.TryFindResource(value) as string;
            }
        }

        public string ResourceIdFalseResult
        {
            get { return _resourceIdFalseResult; }
            set
            {
                _resourceIdFalseResult = value;
                _textFalseResult = Application.Current.TryFindResource(value) as string;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string resultString;
            try
            {
                // A null or non-bool value makes this cast throw, and the catch turns it into an
                // empty string.
                var result = (bool)value;
                resultString = result ? _textTrueResult : _textFalseResult;
            }
            catch (Exception)
            {
                resultString = string.Empty;
            }
            return resultString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object returnValue = Binding.DoNothing;
            try
            {
                var text = (string)value;
                if (!string.IsNullOrEmpty(text))
                {
                    // Only intercept it if one of the two strings put into this class may be it and by default return the right result
                    if (text == _textTrueResult)
                    {
                        returnValue = true;
                    }
                    // Checked after the true text, so if both cached texts are equal a match
                    // returns false. Text that matches neither leaves Binding.DoNothing, so the
                    // source is not updated.
                    if (text == _textFalseResult)
                    {
                        returnValue = false;
                    }
                }
            }
            catch (Exception)
            {
                // Not needing to do anything here since a null value still comes back.
            }
            return returnValue;
        }

        /// <summary>
        /// Returning itself lets XAML use the converter inline as a markup extension, without a
        /// separate resource entry.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
