using Torritix.App.Core;
using Torritix.App.Core.ServiceAccessor;
using Torritix.RALTARIO.CLI.Operations;
using Torritix.RALTARIO.CLI.Log;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.Core;
using System;
using System.Security.Principal;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Threading;
using System.Diagnostics;

namespace Torritix.RALTARIO.CLI
{
    public class Program
    {
        //  Represents the spinning pause between steps of the text indicator.
        private const int WORKING_SPINNER_INTERVAL = 150;

        /* The following sequence of characters is showed in consequence. This creates a spinning
            * animation that indicates to the user there is work in progress. */
        readonly static char[] revolvingIndicatorCharacters = { '|', '/', '-', '\\' };

        /// <summary>
        /// Represents the revolving indicator character currently being print.
        /// </summary>
        static int indicatorCharacterIndex = 0;

        /// <summary>
        /// This is set from outside and read by running operations, with no lock around it.
        /// </summary>
        static bool __isCancellationRequested = false;

        private static IConsoleProcess __process = null;

		// Keeps a reference to the operating system's console output, allowing
		// us to restore it after the console has been muted.
		static TextWriter __consoleOutput =
			TextWriter.Synchronized(Console.Out);

		// Is used to replace the operating system's console output when no messages
		// should be output to the console.
		static StreamWriter __nullStream =
			new StreamWriter(Stream.Null);

        // Counts the messages written to the console.
        private static int __outputLineCount;

        public static bool IsCancellationRequested
        {
            get
            {
                return __isCancellationRequested;
            }
            set
            {
                __isCancellationRequested = value;
            }
        }

        /// <summary>
        /// This holds the outcome of the last operation and is used as the process exit code at the
        /// end of Main.
        /// </summary>
        public static ReturnCodes ReturnCode = ReturnCodes.Normal;

		/// <summary>
		/// This is the well-known SID of the built-in Administrators group.
		/// </summary>
		const string ADMINGRP_SID = "S-1-5-32-544";
		private static bool __canDoReboot = false;

        /// <summary>
        /// Determines whether the process has a tagged reboot preference.
        /// </summary>
        public static bool CanDoReboot
        {
            get
            {
                return __canDoReboot;
            }
            set
            {
                __canDoReboot = value;
            }
        }

        /// <summary>
        /// A synchronization item used to ensure the indicator update doesn't
        /// overlap with other text printing to the screen.
        /// </summary>
        public static object AppIsWorkingLockObject
        {
            get;
        } = new object();

        static System.Threading.Timer __WorkingIndicatorTimer;

        [STAThread]
        public static void Main(string[] args)
        {
            // Ctrl+C is routed to the update model so that a running operation can react to
            // cancellation.
            Console.CancelKeyPress += new ConsoleCancelEventHandler(Operations.UpdateCliModel.CancellationHandler);
            // This is registered first so that the cursor is restored on every path that ends
            // through Exit.
            AppDomain.CurrentDomain.ProcessExit += new EventHandler(CurrentDomain_ProcessExit);

            List<CommandInfo> commandsList = new List<CommandInfo>();

            try
            {
                // Exit terminates the process, so parsing is never reached with zero arguments.
                if (args.Length == 0)
                {
                    CliLog.LogInfo("Please enter a command.", true, true);
                    Exit(ReturnCodes.ParseNoInputArgumentsError);
                }
                commandsList = Arguments.ParseAndEvaluateCommands(args);
                if (commandsList == null || commandsList.Count == 0)
                {
                    CliLog.LogInfo("Invalid input provided.", true, true);
                    Exit(ReturnCodes.ParseNoCommandsProvidedError);
                }

                // Logging silence is decided from the parsed commands, so it has to follow parsing
                // and come before any later step that logs.
                CliLog.ConfigureLogSilent(commandsList);
            }
            catch (Exception ex)
            {
                CliLog.LogDebug(ex.Message, ex);
                // Unable to parse the commands. Something has changed in the 
                // command-line arguments - most likely an invalid command.
                CliLog.LogInfo("An unexpected fatal error occurred.", true, true);

                Exit(ReturnCodes.FatalError);
                return;
            }

            try
            {
                CliLog.LogDebug("Checking the administrative privileges");
                // Rights are checked before any configuration or service access is attempted.
                if (!IsUserAdministrator())
                {
                    CliLog.LogInfo("This application requires Administrative privileges.", true, true);
                    Exit(ReturnCodes.NoAdminPrivilegesError);
                    return;
                }
                CliLog.LogDebug("Administrative privileges verified successfully");

                // Configuration has to be set up before the manufacturer is queried through the
                // service below.
                InitCLI();
            }
            catch (ServiceNotInstalledException)
            {
                Trace.WriteLine(string.Format("Service is unavailable. ServiceName: '{0}'.", "TorritixClientManagementService"));
                CliLog.LogInfo(String.Format("Torritix Command | Update requires the {0}. You can download the {1} from Torritix.com.", "TorritixClientManagementService", "TorritixClientManagementService"), false, true);
                Exit(ReturnCodes.ServiceIsUnavailableError);
            }
            catch (ServiceDisabledException)
            {
                Trace.WriteLine(string.Format("Service is disabled. ServiceName: '{0}'.", "TorritixClientManagementService"));
                CliLog.LogInfo(String.Format("The {0} is disabled. To proceed, enable the {1}.", "TorritixClientManagementService", "TorritixClientManagementService"), false, true);
                Exit(ReturnCodes.ServiceIsDisabledError);
            }
            catch (Exception ex)
            {
                CliLog.LogDebug(ex.Message, ex);
                CliLog.LogInfo("An unexpected fatal error occurred", false, true);

                Exit(ReturnCodes.FatalError);
                return;
            }

            try
            {
                CliLog.LogDebug("Checking system manufacturer");
                // Only Torritix and Cyberel systems are allowed to continue.
                Torritix.Obviria.UserSettings.Configuration.Constants.Manufacturer systemManufacturer = SystemManufacturer.GetSystemManufacturerViaService();
                if (systemManufacturer != Torritix.Obviria.UserSettings.Configuration.Constants.Manufacturer.Torritix && systemManufacturer != Torritix.Obviria.UserSettings.Configuration.Constants.Manufacturer.Cyberel)
                {
                    CliLog.LogInfo("This application is designed to only operate on supported Torritix systems.\n" +
                        "\nPlease contact your system administrator if you believe you have received this message in error.", true, true);
                    Exit(ReturnCodes.NonTorritixSystemError);
                    return;
                }
                CliLog.LogDebug("Manufacturer verified successfully");
            }
            catch (ServiceNotInstalledException)
            {
                Trace.WriteLine(string.Format("Service is unavailable. ServiceName: '{0}'.", "TorritixClientManagementService"));
                CliLog.LogInfo(String.Format("Torritix Command | Update requires the {0}. You can download the {1} from Torritix.com.", "TorritixClientManagementService", "TorritixClientManagementService"), false, true);
                Exit(ReturnCodes.ServiceIsUnavailableError);
            }
            catch (ServiceDisabledException)
            {
                Trace.WriteLine(string.Format("Service is disabled. ServiceName: '{0}'.", "TorritixClientManagementService"));
                CliLog.LogInfo(String.Format("The {0} is disabled. To proceed, enable the {1}.", "TorritixClientManagementService", "TorritixClientManagementService"), false, true);
                Exit(ReturnCodes.ServiceIsDisabledError);
            }
            catch (Exception ex)
            {
                CliLog.LogDebug(ex.Message, ex);
                CliLog.LogInfo("An unexpected fatal error occurred.", false, true);

                Exit(ReturnCodes.FatalError);
                return;
            }

			try
			{
                CliLog.LogDebug("Checking client instance");
                CliInstanceManager cliInstanceMgr = new CliInstanceManager();

				//ensures that only one CLI is running at a time
				bool result = cliInstanceMgr.IsFirstInstance();
				// A second instance exits here, before it can touch the service or run a command.
				if (!result)
				{
					CliLog.LogInfo("An instance of the application is already running on this system.", true, true);
                    Exit(ReturnCodes.AnotherClientInstanceRunningError);
				}

                // The service has to be running as well as installed. This check comes after the
                // instance check, so a refused second instance never queries the service.
                if(!ServiceHelper.GetServiceRunningStatus("TorritixClientManagementService"))
                {
                    CliLog.LogInfo("Service is not running.", false, true);
                    Exit(ReturnCodes.ServiceIsNotRunningError);
                }

                ExecuteCommands(commandsList);

                CliLog.LogInfo("Execution completed.", false, true);

                // The instance is released only when it was acquired. This has to happen before
                // Exit, because Exit ends the process without running further code.
                if (result)
				{
					cliInstanceMgr.ReleaseInstance();
				}

                // A reboot needs both an operation that reported RebootRequired and a reboot
                // preference that allows it.
                if (ReturnCode == ReturnCodes.RebootRequired && CanDoReboot)
				{
					if (RebootSystem())
						CliLog.LogInfo("System rebooting...", false, true);
				}

				// The return code set by the operation becomes the process exit code.
				Exit(ReturnCode);
			}
            catch (ServiceNotInstalledException)
            {
                Trace.WriteLine(string.Format("Service is unavailable. ServiceName: '{0}'.", "TorritixClientManagementService"));
                CliLog.LogInfo(String.Format("Torritix Command | Update requires the {0}. You can download the {1} from Torritix.com.", "TorritixClientManagementService", "TorritixClientManagementService"), false, true);
                Exit(ReturnCodes.ServiceIsUnavailableError);
            }
            catch (ServiceDisabledException)
            {
                Trace.WriteLine(string.Format("Service is disabled. ServiceName: '{0}'.", "TorritixClientManagementService"));
                CliLog.LogInfo(String.Format("The {0} is disabled. To proceed, enable the {1}.", "TorritixClientManagementService", "TorritixClientManagementService"), false, true);
                Exit(ReturnCodes.ServiceIsDisabledError);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("Exception occurred in CLI. Details: " + ex);
                CliLog.LogDebug(ex.Message, ex);
                CliLog.LogInfo("An unexpected fatal error occurred.", false, true);
                Exit(ReturnCodes.FatalError);
            }

        }

		/// <summary>
		/// This runs on every Environment.Exit. It brings back the cursor that the spinner may have
		/// hidden. Console access can throw when no console is attached, so errors are swallowed to
		/// let the exit complete.
		/// </summary>
		private static void CurrentDomain_ProcessExit(object sender, EventArgs e)
		{
			try
			{
				if (!Console.IsOutputRedirected)
				{
					Console.CursorVisible = true;
				}
			}
			catch (Exception)
			{
			}
		}

		public static void InitCLI()
		{
			// initialized CLI file config service.
			Torritix.Obviria.Configuration.ConfigManager.Configure(typeof(Torritix.App.Core.Configuration.DCUCfg),
				new Torritix.Obviria.Configuration.Selector.FirstReadLastWriteSelector(new Torritix.Obviria.Configuration.Storage.ConfigStorage[] {
				new Torritix.Obviria.Configuration.Storage.XmlFileStorage("DCUCfg.xml"),
				new Torritix.Obviria.Configuration.RemoteStorage.RemoteRegistryStorage("HKEY_LOCAL_MACHINE\\SOFTWARE\\Torritix\\UpdateService\\Clients\\CommandUpdate\\Preferences\\Cfg")}),
				true);

			// Initialized remote service for User settings
			Torritix.Obviria.Configuration.ConfigManager.Configure(typeof(Torritix.Obviria.UserSettings.Configuration.Settings),
				new Torritix.Obviria.Configuration.Selector.FirstReadLastWriteSelector(new Torritix.Obviria.Configuration.Storage.ConfigStorage[] {
				Torritix.Obviria.UserSettings.Configuration.SettingsStorage.RemoteSettingsRegistryStorage}), true);

			Torritix.Obviria.Configuration.ConfigManager.Configure(typeof(Torritix.Obviria.ServiceShell.Core.Configuration.CommonCfg),
				new Torritix.Obviria.Configuration.Selector.FirstReadLastWriteSelector(new Torritix.Obviria.Configuration.Storage.ConfigStorage[] {
				new Torritix.Obviria.Configuration.Storage.XmlFileStorage("Common.cfg"),
				new Torritix.Obviria.Configuration.Storage.RegistryStorage("HKLM\\SOFTWARE\\TORRITIX\\UpdateService\\Common")}), true);

            // From here on the normal console output is muted. Only SendMessageToConsole and the
            // spinner write to the real console, each by switching to __consoleOutput briefly and
            // then back to the null stream.
            Console.SetOut(__nullStream);
		}

		internal static void ShowWorkingIndicator()
		{
			// The spinner only makes sense on an interactive console, so it is skipped when output
			// is redirected, when logging is silent or when the work has already finished.
			// __process must be assigned before this is called, because its IsRunning state is
			// read here.
			if (Console.IsOutputRedirected || !__process.IsRunning || CliLog.Silent)
				return;

			// reset the index of the character being printed.
			indicatorCharacterIndex = 0;

			// Hide the cursor while the indicator is spinning.
			Console.CursorVisible = false;

			// The timer starts at once (due time 0) and ticks every 150 ms on a thread-pool
			// thread. With four characters, one full turn of the spinner takes 600 ms.
			__WorkingIndicatorTimer = new System.Threading.Timer(UpdateWorkingIndicator, null, 0, WORKING_SPINNER_INTERVAL);
		}

		private static void UpdateWorkingIndicator(object state)
		{
			// The timer stops itself once the operation is no longer running. It restores the
			// cursor it hid and disposes of itself, so no separate stop call is needed.
			if (!__process.IsRunning)
			{
				if (!Console.IsOutputRedirected)
					Console.CursorVisible = true; // show cursor.

				//Dispose of the timer
				__WorkingIndicatorTimer.Dispose();
				return;
			}
			// Monitor.TryEnter without a timeout returns at once. If another thread is printing a
			// message, this tick is skipped rather than blocking a pool thread, and the spinner
			// simply misses one frame.
			bool lockTaken = false;
			try
			{
				// Don't lock indefinately.
				Monitor.TryEnter(AppIsWorkingLockObject, ref lockTaken);
				
				// DO NOT THROW EXCEPTIONS THIS CAN BE A BIT COSTLY.
				if (lockTaken)
				{
					// Setting the output console here ensures if another thread
					// calls Console.SetOut that the indicator will continue to print
					// to the current output and not its replacement.
					Console.SetOut(__consoleOutput);
					// The cursor is hidden again on each tick because the message writer may have
					// left it visible while printing.
					Console.CursorVisible = false;

					// reset cursor to beginning of previous line and write the next character.
					Console.Write(revolvingIndicatorCharacters[indicatorCharacterIndex]);
					// Moving the cursor back one column makes the next character overwrite this
					// one, so the spinner turns in a single cell.
					Console.CursorLeft--;
					__consoleOutput.Flush();

					// advance the index to the next character to print.
					indicatorCharacterIndex++;

					// reset the index to the one if it current value overflows.
					if (indicatorCharacterIndex == revolvingIndicatorCharacters.Length)
						indicatorCharacterIndex = 0;
				}

			}
            catch (Exception)
            {
            }
            finally
			{
				// Setting the output console here shouldn't be required and should just reset
				// the console to be entirely muted. However, because we unlock while still in this block
				// we need to ensure that the parsons taking the lock before us has completed their work.
				Console.SetOut(__nullStream);

				// release the lock.
				if (lockTaken)
					Monitor.Exit(AppIsWorkingLockObject);
			}
		}

		public static void DisplayHelp()
		{
			SendMessageToConsole(UsageInformation.Usage(), true);
		}

		public static void SendMessageToConsole(string message, bool includeNewline = true, bool copyToStdError = false)
		{
			bool newline = includeNewline;
			try
			{
				lock (AppIsWorkingLockObject)
				{
					if (!Console.IsOutputRedirected && !Console.IsErrorRedirected)
					{


						// Ensure the operating system console is active.
						Console.SetOut(__consoleOutput);

						// If outputting a new line and we actually had other messages, add a space before the newline
						// to ensure our revolving indicator (or return code if its the last thing being printed) is removed first.
						if (newline && __outputLineCount > 0)
						{
							// Add a space to cover up the revolving indicator or the return code if it is the last line printed.
							Console.Write(' ');
							// The space is written before the newline to overwrite a spinner
							// character or a return code left at the cursor.
							Console.Write(Environment.NewLine);
						}
						// else we are updating the current line. Reset the cursor position to the end of the last line and
						// clear it.
						else
						{
							// clear the next two characters in case we still have the revolving indicator or return code printed.
							int currentConsoleColumn = Console.CursorLeft;
							// This overwrites the current line from column 0 through the cursor
							// column, one more cell than the column index, so a trailing spinner
							// character is cleared too. For example, a cursor at column 5 gets six
							// spaces.
							Console.CursorLeft = 0;
							for (int i = 0; i <= currentConsoleColumn; i++)
								Console.Write(' ');

							//reset cursor to the beginning the line
							Console.CursorLeft = 0;
							
						}

						//print the message
						Console.Write(message);

						// flus the console information for automatic calls.
						__consoleOutput.Flush();

						// advance the of lines printed.
						__outputLineCount++;

						// Revert the console back to the output nuer
						Console.SetOut(__nullStream);
					}
					else
					{
						// If the message must be printed write it to standard error and flush.
						if (copyToStdError && !Console.IsErrorRedirected)
						{
							// open the console's standard error.
							using (StreamWriter consoleError = new StreamWriter(Console.OpenStandardError()))
							{

								// We always start off the message with an empty line to ensure
								// the the message isn't merged with last progress loop that was printed.
								if (newline)
									consoleError.Write(string.Format("{0}{1}", Environment.NewLine, message));
								else
									consoleError.Write(message);

								// flush the standard error to the console.
								consoleError.Flush();
							}
						}

						// Open the console's standard output and write the message.
						using (StreamWriter consoleOutput = new StreamWriter(Console.OpenStandardOutput()))
						{
							// This path is used when output or error is redirected. The message
							// always goes to standard output, and additionally to standard error
							// only when copyToStdError is set and standard error is not
							// redirected.
							consoleOutput.WriteLine(message);

							// Flush the output for good measures.
							consoleOutput.Flush();
						}
					}
				}

			}
			catch (Exception)
			{
			}
			
		}

		/// <summary>
		/// Environment.Exit ends the process at once, so no statement after a call to Exit runs,
		/// and the finally blocks of the caller do not run either. Cleanup that must happen on exit
		/// belongs in the ProcessExit handler.
		/// </summary>
		public static void Exit(ReturnCodes code)
		{
			CliLog.LogInfo(string.Format("Program exited with return code: {0}", (int)code), false, true);
			Environment.Exit((int)code);
		}

		private static void ExecuteCommands(List<CommandInfo> commandsList)
		{
            if (commandsList.Count > 1)
            {
                CliLog.LogDebug("Checking if the command /version in the provided inputs");
                // Substring(1) drops the leading switch character of each command. Several
                // commands are accepted only when one of them is version; in that case only the
                // version is shown and the process exits.
                if (commandsList.Any(x => x.Command.Substring(1).Equals("version", StringComparison.InvariantCultureIgnoreCase)))
                {
                    CliLog.LogInfo(string.Format("Version information displayed: {0}", GetVersion()), false, true);
                    Exit(ReturnCodes.Normal);
                }
                else
                {
                    CliLog.LogInfo("Multiple commands provided.", true, true);
                    Exit(ReturnCodes.ParseMultipleCommandsError);
                }
            }

            CommandInfo cmd = commandsList[0];
            // This lowercases the command without its leading switch character, so the case labels
            // below are matched without regard to case.
            string commandName = cmd.Command.Substring(1).ToLowerInvariant();
            CliLog.LogDebug(string.Format("Started executing the command '{0}'.", commandName));
            switch (commandName)
            {
                case "scan":
                    CliLog.LogDebug("Scan Updates command execution started");
                    ExecuteScanCommand(cmd);
                    CliLog.LogDebug("Scan Updates command execution completed");
                    break;
                case "applyupdates":
                    CliLog.LogDebug("Apply Updates command execution started");
                    ExecuteApplyCommand(cmd);
                    CliLog.LogDebug("Apply Updates command execution completed");
                    break;
                case "driverinstall":
                    CliLog.LogDebug("Advanced Driver Restore command execution started");
                    ExecuteDriverInstallCommand(cmd);
                    CliLog.LogDebug("Advanced Driver Restore command execution completed");
                    break;
                case "configure":
                    CliLog.LogDebug("Configure command execution started");
                    ExecuteConfigureCommand(commandsList);
                    break;
                case "generateencryptedpassword":
                    CliLog.LogDebug("Password encryption command execution started");
                    global::DCU.CLI.Encyption.EncryptionSettings pwdEncryption = new global::DCU.CLI.Encyption.EncryptionSettings();
                    pwdEncryption.EncryptCliSettings(commandsList[0].CommandOption);
                    CliLog.LogInfo("Password encryption command execution completed", false, true);
                    break;
                case "version":
                    CliLog.LogDebug("Version command execution started");
                    CliLog.LogInfo(string.Format("Version information displayed: {0}", GetVersion()), null, true, true);
                    CliLog.LogDebug("Version command execution completed");
                    Exit(ReturnCodes.Normal);
                    break;
                default:
                    DisplayHelp();
                    Exit(ReturnCodes.Normal);
                    break;
            }
        }

        private static void ExecuteConfigureCommand(List<CommandInfo> commandsList)
        {
            // The silent and outputlog options only control logging. A configure call carrying
            // nothing else has no setting to change and is rejected with a parse error.
            if (commandsList[0].CommandOption.Where(x => x.Key.Substring(1).ToLower() != "silent".ToLower() && x.Key.Substring(1).ToLower() != "outputlog".ToLower()).ToDictionary(x => x.Key, y => y.Value).Count > 0)
            {
                Configuration.ConfigureSettings ConfigureSettings = new Configuration.ConfigureSettings();
                ConfigureSettings.ConfigureCliSettings(commandsList[0].CommandOption);
                CliLog.LogDebug("Configure command execution completed");
            }
            else
            {
                CliLog.LogInfo("Input does not contain options to configure a setting.", true, true);
                Exit(ReturnCodes.ParseRequiredOptionsNotProvidedError);
            }
        }

        private static void ExecuteDriverInstallCommand(CommandInfo cmd)
        {
            bool rebootValue = false;
            if (cmd != null)
            {
                // The driver library location and the reboot consent are read from the command's
                // options before the worker is created.
                Uri driverPath = Operations.OperationData.GetDriverLibraryLocationValue(cmd);
                rebootValue = OperationData.GetRebootConsentValue(cmd);

                __process = new Operations.DriverInstallConsole(driverPath, rebootValue);
                // The operation runs on a named worker thread, but Main joins it at once, so
                // commands still run one after another. The named thread makes the worker easy to
                // identify while debugging.
                Thread driverInstallWorker = new Thread(__process.Run);
                driverInstallWorker.Name = "DriverInstallWorker";
                driverInstallWorker.Start();
                driverInstallWorker.Join();
            }
            else
            {
                CliLog.LogInfo("Invalid input provided.", true, true);
                Exit(ReturnCodes.ParseNoCommandsProvidedError);
            }
        }

        private static void ExecuteApplyCommand(CommandInfo cmd)
        {
            Uri catalogLocation = null;
            bool rebootValue = false;
            bool autosuspendBitLockerValue = false;
            string biosPassword = string.Empty;
            string encryptedBIOSPassword = string.Empty;

            if(cmd!=null)
            {
                // The filter, catalog location, reboot consent, BitLocker suspension and BIOS
                // password values are all read from the command's options before the worker is
                // created.
                System.Linq.Expressions.Expression<Predicate<Torritix.Obviria.Update.SoftwareComponentFilter>> filter = OperationData.GetFilterCriteria(cmd);
                catalogLocation = OperationData.GetCatalogLocationValue(cmd);
                rebootValue = OperationData.GetRebootConsentValue(cmd);
                autosuspendBitLockerValue = OperationData.GetAutoSuspendBitLockerValue(cmd);
                OperationData.GetBIOSPasswordInfo(cmd, out biosPassword, out encryptedBIOSPassword);

                __process = new Operations.ApplyUpdatesConsole(filter, catalogLocation, rebootValue, autosuspendBitLockerValue, biosPassword, encryptedBIOSPassword);
                Thread applyUpdateWorker = new Thread(__process.Run);
                applyUpdateWorker.Name = "ApplyUpdatesWorker";
                applyUpdateWorker.Start();
                applyUpdateWorker.Join();
            }
            else
            {
                CliLog.LogInfo("Invalid input provided.", true, true);
                Exit(ReturnCodes.ParseNoCommandsProvidedError);
            }
        }

        private static void ExecuteScanCommand(CommandInfo cmd)
        {
            UpdateCliModel updateCliModel = new UpdateCliModel();
            string filterString = string.Empty;
            string catalogLocation = string.Empty;
            Uri catalogLocationUri = null;

            if (cmd != null)
            {
                    // The report path value is read into filterString and passed as the last
                    // argument of the scan console. Reboot consent is always false for a scan.
                    filterString = Operations.OperationData.GetReportPathValue(cmd);
                    catalogLocationUri = Operations.OperationData.GetCatalogLocationValue(cmd);

                __process = new Operations.ScanUpdatesConsole
                    (
                        Operations.OperationData.GetFilterCriteria(cmd),
                        catalogLocationUri,
                        false,
                        filterString
                    );

                Thread scanWorker = new Thread(__process.Run);
                scanWorker.Name = "ScanUpdatesWorker";
                scanWorker.Start();
                scanWorker.Join();
            }
            else
            {
                CliLog.LogInfo("Invalid input provided.", true, true);
                Exit(ReturnCodes.ParseNoCommandsProvidedError);
            }
        }

        private static bool IsUserAdministrator()
        {
            // The process is treated as administrative when its Windows principal is in the
            // built-in Administrators group (ADMINGRP_SID); Mono has no UserClaims to search.
            return new System.Security.Principal.WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }

        public static string GetVersion()
        {
            string appName = "Torritix Command | Update ";
            string appVersion = "v{0}";
            Version assemblyVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            return String.Format(appName + appVersion, String.Format("{0}.{1}.{2}", assemblyVersion.Major.ToString(), assemblyVersion.Minor.ToString(), assemblyVersion.Build.ToString()));
        }

        private static bool RebootSystem()
        {
            return WindowsManagement.DoSystemRestart();
        }
    }
}
