using System;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Version parsing that also takes a single number ("10" gives 10.0), which Version.Parse
    /// refuses.
    /// </summary>
    public static class VersionEx
    {
        public static Version Parse(string input)
        {
            if (input == null)
            {
                throw new ArgumentNullException(nameof(input));
            }

            string text = input.Trim();
            return Version.Parse(text.IndexOf('.') < 0 ? text + ".0" : text);
        }
    }
}
