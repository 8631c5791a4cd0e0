/*
 * Turns command-line options into an encrypted password, checking each input before BlobHelper
 * encrypts it with the supplied key. Logging switches are removed from the option map first. The
 * key and password options are then required, and an optional output path decides whether the
 * result goes to the log or to a read-only file. Every outcome is reported through CliLog and
 * passed to Program.Exit with its own return code.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Torritix.App.Core.Utilities;
using Torritix.Obviria.FrameworkCore;
using Torritix.RALTARIO.CLI;
using Torritix.RALTARIO.CLI.Log;

#endregion

namespace DCU.CLI.Encyption
{
    public class EncryptionSettings
    {
        #region Public and Internal Methods

        /// <summary>
        /// Option keys are matched after their first character is dropped and the rest lowercased,
        /// so "-Password" and "/password" both match. When several keys match, First takes the
        /// earliest in enumeration order.
        /// </summary>
        public void EncryptCliSettings(Dictionary<string, string> commandOption)
        {
            try
            {
                string outputPath = null;
                var password = "";

                if (commandOption != null)
                {
                    // Removes the silent and outputlog switches so they never take part in
                    // matching. An empty key makes Substring(1) throw, which ends in the general
                    // catch with EncryptionError.
                    commandOption = commandOption.Where(
                        x => x.Key.Substring(1).ToLower() != "silent".ToLower() &&
                        x.Key.Substring(1).ToLower() != "outputlog".ToLower()).ToDictionary(y => y.Key,
                        y => y.Value);

                    // Both encryptionkey and password must be present to go on; if either is
                    // missing, control falls through to the incomplete-option message.
                    if (
                        commandOption.Any(
                            item => item.Key.Substring(1).ToLower().Equals("encryptionkey"))) // Key option; mandatory
                    {
                        // Password option
                        if (commandOption.Any(item => item.Key.Substring(1).ToLower().Equals("password")))
                        {
                            password = commandOption.First(
                            item => item.Key.Substring(1).ToLower().Equals("password")).Value;
                            // Rejects blank passwords and any over 64 characters, so a
                            // 65-character password fails with ParseInvalidOptionDataError.
                            if (string.IsNullOrWhiteSpace(password) || password.Length > 64)
                            {
                                CliLog.LogInfo("Password provided is invalid.", true, true);
                                Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
                            }

                            // Output Path option
                            if (
                                commandOption.Any(
                                    item => item.Key.Substring(1).ToLower().Equals("outputpath")))
                            {
                                // ValidateDirectoryPath writes the checked directory into
                                // outputPath through the ref argument, and its callback logs any
                                // exception message it reports.
                                if (
                                    FilePathUtility.ValidateDirectoryPath(
                                        commandOption.First(
                                            item =>
                                                item.Key.Substring(1).ToLower().Equals("outputpath")).Value,
                                        ref outputPath, true, exc =>
                                        {
                                            CliLog.LogInfo(exc.Message, false, true);
                                        }) != FilePathUtility.PathValidationResult.Success)
                                {
                                    CliLog.LogInfo("Output path provided is invalid.", true, true);
                                    Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
                                }
                            }

                            // Encryption Key option
                            var encryptionKey =
                                commandOption.First(
                                    item => item.Key.Substring(1).ToLower().Equals("encryptionkey")).Value;
                            string result;

                            // On failure ValidateKey supplies its explanation in result, which
                            // becomes the logged error.
                            if (!BlobHelper.ValidateKey(encryptionKey, out result))
                            {
                                CliLog.LogInfo(result, true, true);
                                Program.Exit(ReturnCodes.ParseInvalidOptionDataError);
                            }

                            var encryptedPassword = BlobHelper.CreateBlob(password, encryptionKey);

                            // Without an outputpath option, outputPath stays null, so the
                            // encrypted value is written to the log instead of a file.
                            if (string.IsNullOrEmpty(outputPath))
                            {
                                CliLog.LogInfo(
                                    string.Format("Encrypted password: {0}{1}", Environment.NewLine,
                                        encryptedPassword), false, true);
                            }
                            else
                            {
                                var filePath = Path.Combine(outputPath, ENCRYPTED_PASSWORD_FILE);

                                // A file from an earlier run is left read-only, and
                                // File.WriteAllText throws UnauthorizedAccessException on a
                                // read-only file, so the attributes are reset first.
                                if (File.Exists(filePath))
                                {
                                    File.SetAttributes(filePath, FileAttributes.Normal);
                                }

                                File.WriteAllText(filePath, encryptedPassword);

                                // All three timestamps get the same fixed value built from this
                                // binary form rather than the current time.
                                var onlyOnDate = DateTime.FromBinary(Convert.ToInt64(662652114710000000));
                                File.SetCreationTime(filePath, onlyOnDate);
                                File.SetLastAccessTime(filePath, onlyOnDate);
                                File.SetLastWriteTime(filePath, onlyOnDate);

                                // Marks the file read-only and excluded from content indexing; the
                                // check above clears this before the next overwrite.
                                File.SetAttributes(filePath, FileAttributes.ReadOnly | FileAttributes.NotContentIndexed);
                                CliLog.LogInfo(
                                    string.Format(
                                        "An encrypted password was saved to the file '{0}'.", filePath), false, true);
                            }

                            Program.Exit(ReturnCodes.Normal);
                            return;
                        }
                    }

                    // Reached when encryptionkey or password is absent, including when the option
                    // map is empty.
                    CliLog.LogInfo(string.Format("{0}", INCOMPLETE_OPTION_PROVIDED), true, true);
                    Program.Exit(ReturnCodes.ParseRequiredOptionsNotProvidedError);
                }
                else
                {
                    CliLog.LogInfo("Command line options are missing or invalid.", true, true);
                    Program.Exit(ReturnCodes.ParseNoInputArgumentsError);
                }
            }
            catch (CryptographicException excep)
            {
                // The full exception goes only to the debug log. Any CryptographicException raised
                // in the block gets its own return code rather than the generic EncryptionError.
                CliLog.LogDebug(excep.Message, excep);
                CliLog.LogInfo(
                    "An error occurred while encrypting the password with the encryption key provided.",
                    true, true);
                Program.Exit(ReturnCodes.EncryptionCryptographicException);
            }
            catch (Exception excg)
            {
                // Any other failure, such as a file I/O error while writing the output file, ends
                // with EncryptionError.
                CliLog.LogDebug(excg.Message, excg);
                CliLog.LogInfo("An error occurred while executing the provided CLI command(s).", true, true);
                Program.Exit(ReturnCodes.EncryptionError);
            }
        }

        #endregion

        /// <summary>
        /// Shared message text and output file name; REGEX_QUOTES matches a leading or trailing
        /// double quote.
        /// </summary>
        public const string INCOMPLETE_OPTION_PROVIDED = "Incomplete option provided.";
        public const string ENCRYPTED_PASSWORD_FILE = "encryptedPassword.txt";
        public const string REGEX_QUOTES = "^\"|\"$";
    }
}
