/*
 * Builds the command-line help text and wraps it to fit the current console width. Usage assembles
 * a fixed list of lines, where an empty string stands for a blank line and a leading four-space
 * indent marks an indented line, and hands the list to FormatHelpInfo. FormatHelpInfo sends each
 * non-empty line to ReWrapText with a width of Console.BufferWidth minus 15, then puts the
 * indentation back: an indented line keeps four spaces on its first row and gets eight on each
 * continuation row. ReWrapText collapses whitespace and cuts the text at the last space that fits,
 * falling back to a hard cut when none does. Apart from the two note constants, the methods share
 * no state.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Torritix.RALTARIO.CLI
{
    /// <summary>
    /// Only static members are used, so callers never create an instance; Usage is the entry point
    /// and ReWrapText is also public for direct use.
    /// </summary>
    public class UsageInformation
    {
        /// <summary>
        /// Appended through string.Format to the descriptions of -proxyHost, -proxyPort,
        /// -proxyAuthentication, -proxyUsername and -proxyPassword, so a change to this text shows
        /// up in all five entries at once.
        /// </summary>
        private const string PROXY_NOTE =
        "NOTE: Changing this option will cause validation of all custom proxy settings.";

        /// <summary>
        /// Shared suffix for the -importSettings, -lockSettings and -exportSettings descriptions;
        /// editing it changes all three help entries together.
        /// </summary>
        private const string SILENT_NOTE =
        "NOTE: This option cannot be used with any other options except -outputLog and -silent.";

        /// <summary>
        /// Get the usage information
        /// </summary>
        /// <returns>String with usage information</returns>
        public static string Usage()
        {
            // Order in this list is the printed order. Each string.Empty becomes one blank line,
            // and an entry that starts with four spaces gets a hanging indent if it wraps, so new
            // option text should keep that prefix to line up with its neighbours. The usage line
            // takes the program name from the application domain's FriendlyName at run time rather
            // than hard-coding it.
            var usage = new List<string>()
            {
                string.Empty,
                Program.GetVersion(),
                "Usage:",
                string.Empty,
                string.Format("{0} /<command> [-<option1>=<value1>] [-<option2>=<value2>]...", AppDomain.CurrentDomain.FriendlyName),
                string.Empty,
                "Commands: ",
                "    /help - Displays usage information.",
                "    /? - Displays usage information.",
                string.Empty,
                "    /scan - Performs a system scan to determine the updates for the current system configuration.",
                "    This command supports the following options: -catalogLocation, -updateSeverity, -updateType, -updateDeviceCategory, -report, -silent, -outputLog",
                string.Empty,
                "    /applyUpdates - Applies all updates for the current system configuration.",
                "    This command supports the following options: -catalogLocation, -updateSeverity, -updateType, -updateDeviceCategory, -reboot, -silent, -outputLog, -autoSuspendBitLocker, -encryptionKey, -encryptedPassword, -encryptedPasswordFile",
                string.Empty,
                "    /driverInstall - Installs all base drivers for the current system configuration on a freshly installed operating system.",
                "    This command supports the following options: -driverLibraryLocation, -reboot, -silent, -outputLog",
                string.Empty,
                "    /configure - Allows configuration of Torritix Command | Update based on settings provided in the supported options.",
                "    This command supports the following options: -importSettings, -exportSettings, -lockSettings, -biosPassword, -advancedDriverRestore, -driverLibraryLocation, -catalogLocation, -downloadLocation, -updateSeverity, -updateType, -updateDeviceCategory, -userConsent, -customProxy, -proxyAuthentication, -proxyHost, -proxyPort, -proxyUsername, -proxyPassword, -silent, -outputLog, -scheduleAction, -scheduleWeekly, -scheduleMonthly, -scheduleManual, -scheduleAuto, -scheduledReboot, -restoreDefaults, -autoSuspendBitLocker",
                string.Empty,
                "    /generateEncryptedPassword - Generates an encrypted BIOS password.",
                "    This command supports the following options: -encryptionKey, -password, -outputPath",
                string.Empty,
                "    /version - Displays the version.",
                string.Empty,
                string.Empty,
                "The following options are available to use with the commands:",
                string.Empty,
                "    -help - Displays usage information.",
                "    -? - Displays usage information.",
                string.Empty,
                "    -catalogLocation - Allows the user to set the repository/catalog file location. If used with /applyUpdates, only one path may be specified.",
                "    Expected value(s): <file path(s)>",
                "    Ex: > raltario-cli /configure -catalogLocation=C:\\catalog.xml;C:\\catalog2.xml",
                "    Ex: > raltario-cli /applyUpdates -catalogLocation=C:\\catalog.xml",
                string.Empty,
                "    -driverLibraryLocation - Allows the user to set the system driver catalog location. If this option is not specified, the driver library shall be downloaded from Torritix.com. NOTE: Requires functional networking components.",
                "    Expected value(s): <file path>",
                "    Ex: > raltario-cli /configure -driverLibraryLocation=C:\\Temp\\DriverLibrary.cab",
                string.Empty,
                "    -advancedDriverRestore - Allows the user to enable or disable the Advanced Driver Restore feature in the UI.",
                "    Expected value(s): <enable|disable>",
                "    Ex: > raltario-cli /configure -advancedDriverRestore=disable",
                string.Empty,
                "    -updateSeverity - Allows the user to filter updates based on severity.",
                "    Expected value(s): (critical,recommended,optional)",
                "    Ex: > raltario-cli /configure -updateSeverity=recommended,optional",
                string.Empty,
                "    -updateType - Allows the user to filter updates based on update type.",
                "    Expected value(s): (bios,firmware,driver,application,others)",
                "    Ex: > raltario-cli /configure -updateType=bios",
                string.Empty,
                "    -updateDeviceCategory - Allows the user to filter updates based on device type.",
                "    Expected value(s): (audio,video,network,storage,input,chipset,others)",
                "    Ex: > raltario-cli /configure -updateDeviceCategory=network,storage",
                string.Empty,
                string.Format("    -importSettings - Allows the user to import application settings file. {0}", SILENT_NOTE),
                "    Expected value(s): <file path>",
                "    Ex: > raltario-cli /configure -importSettings=C:\\Temp\\Settings.xml",
                string.Empty,
                string.Format("    -lockSettings - Allows the user to lock all the settings in the UI. {0}", SILENT_NOTE),
                "    Expected value(s): <enable|disable>",
                "    Ex: > raltario-cli /configure -lockSettings=enable",
                string.Empty,
                string.Format("    -exportSettings - Allows the user to export application settings to the specified folder path. {0}", SILENT_NOTE),
                "    Expected value(s): <folder path>",
                "    Ex: > raltario-cli /configure -exportSettings=C:\\Temp\\",
                string.Empty,
                "    -reboot - Reboot the system automatically (if required).",
                "    Expected value(s): <enable|disable>",
                "    Ex:> raltario-cli /applyUpdates -reboot=enable",
                string.Empty,
                "    -userConsent - Allows the user to opt-in or opt-out to send information to Torritix regarding the update experience.",
                "    Expected value(s): <enable|disable>",
                "    Ex: > raltario-cli /configure -userConsent=disable",
                string.Empty,
                "    -report - Allows the user to create an XML report of the applicable updates.",
                "    Expected value(s): <folder path>",
                "    Ex: > raltario-cli /scan -report=C:\\Temp\\",
                string.Empty,
                "    -biosPassword - Allows the user to provide the unencrypted BIOS password. The password will be cleared if a password is not provided or \"\" is supplied. NOTE: The value needs to be enclosed in double quotes.",
                "    Expected value(s): <password|\"\">",
                "    Ex: > raltario-cli /configure -biosPassword=\"Test1234\"",
                string.Empty,
                "    -downloadLocation - Allows the user to specify the location to override the default application download path.",
                "    Expected value(s): <folder path>",
                "    Ex: > raltario-cli /configure -downloadLocation=C:\\Temp\\AppDownload",
                string.Empty,
                "    -silent - Allows the user to hide status and progress information on the console.",
                "    Expected value(s): None",
                "    Ex: > raltario-cli /scan -silent",
                string.Empty,
                "    -outputLog - Allows the user to log the status and progress information of a command execution in a given log path.",
                "    Expected value(s): <file path> with .log extension",
                "    Ex: > raltario-cli /scan -outputLog=C:\\Temp\\scanOutput.log",
                string.Empty,
                "    -customProxy - Allows the user to enable or disable the use of custom proxy. NOTE: Setting this option to enable will cause validation of all custom proxy settings.",
                "    Expected value(s): <enable|disable>",
                "    Ex: > raltario-cli /configure -customProxy=enable",
                string.Empty,
                string.Format("    -proxyHost - Allows the user to specify the proxy host. Giving an empty string as the value to this option clears proxy host. {0}", PROXY_NOTE),
                "    Expected value(s): <FQDN|IP address|\"\">",
                "    Ex: > raltario-cli /configure -proxyHost=proxy.com",
                "    Ex: > raltario-cli /configure -proxyHost=\"\"",
                string.Empty,
                string.Format("    -proxyPort - Allows the user to specify the proxy port. Giving an empty string as the value to this option clears proxy port. {0}", PROXY_NOTE),
                "    Expected value(s): <port|\"\">",
                "    Ex: > raltario-cli /configure -proxyPort=8080",
                "    Ex: > raltario-cli /configure -proxyPort=\"\"",
                string.Empty,
                string.Format("    -proxyAuthentication - Allows the user to enable or disable the use of proxy authentication. {0}", PROXY_NOTE),
                "    Expected value(s): <enable|disable>",
                "    Ex: > raltario-cli /configure -proxyAuthentication=enable",
                string.Empty,
                string.Format("    -proxyUsername - Allows the user to specify the proxy username. Giving an empty string as the value to this option clears proxy username. {0}", PROXY_NOTE),
                "    Expected value(s): <username|\"\">",
                "    Ex: > raltario-cli /configure -proxyUsername=\"john doe\"",
                "    Ex: > raltario-cli /configure -proxyUsername=\"\"",
                string.Empty,
                string.Format("    -proxyPassword - Allows the user to specify the proxy password. Giving an empty string as the value to this option clears proxy password. {0} The value needs to be enclosed in double quotes", PROXY_NOTE),
                "    Expected value(s): <password|\"\">",
                "    Ex: > raltario-cli /configure -proxyPassword=\"my password\"",
                "    Ex: > raltario-cli /configure -proxyPassword=\"\"",
                string.Empty,
                "    -scheduleAction - Allows the user to specify the action to perform when updates are found.",
                "    Expected value(s): <NotifyAvailableUpdates | DownloadAndNotify | DownloadInstallAndNotify>",
                "    Ex: > raltario-cli /configure -scheduleAction=NotifyAvailableUpdates",
                string.Empty,
                "    -scheduleWeekly - Allows the user to specify the day of the week and time on which to schedule an update. NOTE: This option cannot be used with -scheduleManual, -scheduleAuto, -scheduleMonthly.",
                "    Expected value(s): Day [< Sun | Mon | Tue | Wed | Thu | Fri | Sat >],Time[00:00(24 hr format, 15 mins increment)]",
                "    Ex: > raltario-cli /configure -scheduleWeekly=Mon,23:45",
                string.Empty,
                "    -scheduleMonthly - Allows the user to specify the day of the month and time on which to schedule an update. If the scheduled day is greater than the last day of the month, the update will be performed on the last day of that month. NOTE: This option cannot be used with -scheduleManual, -scheduleAuto, -scheduleWeekly",
                "    Expected value(s): Date of month [1 - 31],Time[00:00(24 hr format, 15 mins increment)]",
                "    Ex: > raltario-cli /configure -scheduleMonthly=28,00:45",
                string.Empty,
                "    -scheduleManual - Allows the user to disable the automatic schedule and enable only manual updates. NOTE: This option cannot be used with -scheduleAuto, -scheduleWeekly, -scheduleMonthly",
                "    Expected value(s): None",
                "    Ex: > raltario-cli /configure -scheduleManual",
                string.Empty,
                "    -scheduleAuto - Allows the user to enable the default automatic update schedule. NOTE: Automatic updates execute every 3 days. Also, this option cannot be used with -scheduleManual, -scheduleWeekly, -scheduleMonthly",
                "    Expected value(s): None",
                "    Ex: > raltario-cli /configure -scheduleAuto",
                string.Empty,
                "    -scheduledReboot - Allows the user to schedule a reboot time, in minutes, after updates are applied.",
                "    Expected value(s): <0|5|15|60> (NOTE: 0=Never reboot)",
                "    Ex: > raltario-cli /configure -scheduledReboot=5",
                string.Empty,
                "    -encryptedPassword - Allows the user to pass the encrypted password in-line along with the encryption key that was used to generate it. NOTE: -encryptionKey is required to be specified along with this option. Also, this value needs to be enclosed in double quotes.",
                "    Expected value(s): <encrypted password>",
                "    Ex: > raltario-cli /applyUpdates -encryptedPassword=\"myEncryptedPassword\" -encryptionKey=\"myEncryptionKey\"",
                string.Empty,
                "    -encryptionKey - Allows the user to specify the encryption key used to encrypt the password. NOTE: The key provided must be at least six nonwhitespace characters and include an uppercase letter, a lowercase letter, and a digit. Also, this value needs to be enclosed in double quotes.",
                "    Expected value(s): <encryption key>",
                "    Ex: > raltario-cli /applyUpdates -encryptedPassword=\"myEncryptedPassword\" -encryptionKey=\"myEncryptionKey\"",
                "    Ex: > raltario-cli /generateEncryptedPassword -encryptionKey=\"myEncryptionKey\" -password=\"myPassword\" -outputPath=C:\\Temp",
                string.Empty,
                "    -encryptedPasswordFile - Allows the user to pass the encrypted password via file. NOTE: -encryptionKey is required to be specified along with this option.",
                "    Expected value(s): <file path>",
                "    Ex: > raltario-cli /applyUpdates -encryptedPasswordFile=C:\\Temp\\EncryptedPasswordFile.txt -encryptionKey=\"myEncryptionKey\"",
                string.Empty,
                "    -password - Allows the user to specify the password to be encrypted. NOTE: -encryptionKey is required to be specified along with this option. Also, this value needs to be enclosed in double quotes.",
                "    Expected value(s): <password>",
                "    Ex: > raltario-cli /generateEncryptedPassword -encryptionKey=\"myEncryptionKey\" -password=\"myPassword\"",
                string.Empty,
                "    -outputPath - Allows the user to specify the folder path to which encrypted password file is saved.",
                "    Expected value(s): <folder path>",
                "    Ex: > raltario-cli /generateEncryptedPassword -encryptionKey=\"myEncryptionKey\" -password=\"myPassword\" -outputPath=C:\\Temp",
                string.Empty,
                "    -restoreDefaults - Allows the user to restore default settings.",
                "    Expected value(s): None",
                "    Ex: > raltario-cli /configure -restoreDefaults",
                string.Empty,
                "    -autoSuspendBitLocker - Allows the user to enable or disable the automatic suspension of BitLocker, when applying BIOS updates.",
                "    Expected value(s): <enable|disable>",
                "    Ex: > raltario-cli /configure -autoSuspendBitLocker=enable",
                string.Empty
            };

            // Wrap the text so that it fits in the console window.
            return FormatHelpInfo(usage).ToString();
        }

        /// <summary>
        /// Formats help information with word wraps and adds extra space to lines that start with four spaces.
        /// </summary>
        /// <param name="list">List of help information strings</param>
        /// <returns>Formatted string builder</returns>
        private static System.Text.StringBuilder FormatHelpInfo(List<string> list)
        {
            // A single builder collects every formatted row; each row is ended with AppendLine, so
            // the result uses the platform's newline sequence.
            System.Text.StringBuilder formattedString = new System.Text.StringBuilder();
            foreach (string item in list)
            {
                // Blank entries skip the wrapping step entirely and produce just a line break,
                // which keeps the spacing between help sections.
                if (string.IsNullOrEmpty(item))
                {
                    formattedString.AppendLine();
                    continue;
                }

                // The width passed in is 15 narrower than the console buffer because the
                // indentation added afterwards is not counted by ReWrapText. With a buffer width
                // of 120, chunks are at most 105 characters, and a continuation row with its
                // eight-space prefix reaches at most 113 characters.
                List<string> wrappedItems = ReWrapText(item, Console.BufferWidth - 15);

                // A single chunk means the text already fits, so the original string is written as
                // is below, which keeps its own leading spaces; only text that really wraps is
                // rebuilt from the chunks.
                if (wrappedItems.Count > 1)
                {
                    // ReWrapText collapses the four leading spaces into one and then trims it
                    // away, so the indent is lost in the chunks and has to be restored here from
                    // the original item.
                    if (item.StartsWith("    "))
                    {
                        // The first row gets back the same four-space indent the item started
                        // with.
                        formattedString.AppendLine("    " + wrappedItems[0]);
                        for (int x = 1; x < wrappedItems.Count; x++)
                        {
                            // Continuation rows are pushed four columns further in than the first
                            // row, so wrapped text reads as one hanging paragraph under the option
                            // name.
                            formattedString.AppendLine("        " + wrappedItems[x]);
                        }
                    }
                    else
                    {
                        // Entries without the four-space prefix, such as the headings and the
                        // usage line, are written as plain chunks with no indentation.
                        wrappedItems.ForEach(line =>
                        {
                            formattedString.AppendLine(line);
                        });
                    }
                }
                else
                {
                    // Text that fits is appended unchanged; for example "Usage:" yields one chunk
                    // and is written exactly as listed.
                    formattedString.AppendLine(item);
                }
            }

            // The builder is returned instead of a string; Usage turns it into the final text with
            // ToString.
            return formattedString;
        }

        /// <summary>
        /// ReWrap text so that it fits on the console. The text will be placed on a single line. 
        /// A list of strings will be returned where each item contains the portion of the text that will fit within the console;
        /// </summary>
        /// <param name="textblock">Text that will not fit on one line</param>
        /// <param name="size">Maximum characters that can be displayed on each line</param>
        /// <returns></returns>
        public static List<string> ReWrapText(string textblock, int size)
        {
            // split into lines
            List<string> unWrapped = new List<string>();

            // Get the items on a single line
            string text = Regex.Replace(textblock, @"\s+", " ");

            // Start index, in the whitespace-collapsed text, of the next chunk to cut; it only
            // moves forward, by a full width or up to a space.
            int offset = 0;

            // Runs only while more than size characters remain after offset; the last piece of at
            // most size characters is added after the loop. Text no longer than size never enters
            // the loop.
            while (text.Length > offset + size)
            {
                string substring = string.Empty;
                // The character just past the window decides the cut: if it is a space, the window
                // ends exactly on a word boundary.
                char outChar = text[offset + size];

                // If the substring is less than the size and the last character is space, output substring and move the pointer.
                if (outChar == ' ')
                {
                    // A cut at the full width is taken here; the space that follows starts the
                    // next chunk and is removed there by Trim.
                    substring = text.Substring(offset, size);
                    offset += size;
                }
                else // If the substring is less than size, find last space on the line
                {
                    // Scans back from the last character inside the window to find the rightmost
                    // space. For "aaa bbb ccc" with size 5, text[5] is 'b', so the scan checks
                    // index 4 ('b') and stops at index 3 (' '), leaving last at 3.
                    int last = size - 1;
                    outChar = text[last + offset];
                    // The scan stops at a space or at index 0 of the window; reaching 0 is treated
                    // as no space found, even if the window's first character is a space.
                    while (outChar != ' ' && last > 0)
                    {
                        outChar = text[--last + offset];
                    }

                    // If there is no space on the line, just split the string
                    if (last == 0)
                    {
                        // With no space to break on, for example a long file path, the word is
                        // split at exactly size characters and the rest carries on in the next
                        // chunk.
                        substring = text.Substring(offset, size);
                        offset += size;
                    }
                    else
                    {
                        // Takes the characters before the space and moves offset onto the space
                        // itself. In the "aaa bbb ccc" example this gives "aaa" and offset 3; the
                        // next pass finds text[7] is a space at once, takes " bbb" and trims it to
                        // "bbb", moving offset to 7.
                        substring = text.Substring(offset, last);
                        offset += last;
                    }
                }

                // Trim removes the leading space a chunk gets when the previous cut ended just
                // before a space, so no row starts with a blank. Because of that space, such a
                // chunk shows at most size minus one visible characters.
                unWrapped.Add(substring.Trim());
            }

            // If we haven't copied the whole string, copy the remaining text
            if (offset < text.Length)
            {
                // Adds whatever the loop left, which is at most size characters; in the example
                // offset 7 leaves " ccc", giving "ccc" and the result "aaa", "bbb", "ccc".
                unWrapped.Add(text.Substring(offset).Trim());
            }

            // An empty input gives an empty list, and whitespace-only input gives a list holding
            // one empty string; FormatHelpInfo never passes either, because it handles empty items
            // itself and writes single-chunk items unchanged.
            return unWrapped;
        }
    }
}
