/*
 * Base view model for the main window. It formats the running assembly's version and raises one
 * per-instance event and two static events that notify subscribers of inventory, download-filter
 * and driver-restore changes. It builds the settings command lazily, blocks it while an update
 * runs, and reports application errors through a message box, shutting down on fatal ones. When
 * the app runs interactively as admin, it opens the setup dialog once, after the main window first
 * renders.
 */
using Torritix.Clarity.Controls;
using Torritix.App.Core.Configuration;
using Torritix.Obviria.Logger;
using Torritix.Clarity.MVVM;
using Torritix.RALTARIO.ViewModels.Interface;
using Torritix.RALTARIO.Views;
using Torritix.GUI.Core.Constants;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Reflection;
using System.Runtime.Remoting.Contexts;
using System.Runtime.InteropServices.ComTypes;

namespace Torritix.RALTARIO.ViewModels.Base
{
	public class MainViewModelBase : ViewModel, IMainViewModel
	{
		public string Version
		{
			get
			{
                Version version = Assembly.GetExecutingAssembly().GetName().Version;
                return $"v {version.Major.ToString()}.{version.Minor.ToString()}.{version.Build.ToString()}";
			}
		}
		/// <summary>
		/// Occurs when system inventory changed
		/// </summary>
		public event EventHandler OnSystemInventoryChanged = null;
		
		/// <summary>
		/// Occurs when download filter has changed
		/// </summary>
		public static event EventHandler OnDownloadFilterChanged = null;
		
		/// <summary>
		/// Occurs when Advanced Driver restore is available status has changed
		/// </summary>
		public static event EventHandler OnAdvancedDriverRestoreIsAvailableChanged = null;

		private static readonly ILog _logger = LogManager.GetLogger(typeof(MainViewModelBase));

    	/// <summary>
		/// Main View Model Constructor
		/// </summary>
		public MainViewModelBase()
		{
			MainWindow window = App.Current.MainWindow as MainWindow;
			// The setup popup is wired up only if the main window already exists when this
			// constructor runs; otherwise it is never scheduled.
			if (window != null && !App.IsRunningUnattended && App.IsAdmin)
			{
				window.ContentRendered += this.MainWindow_ContentRendered;
			}
		}
		
		/// <summary>
		/// Signals a system inventory change occured for any of the device categories
		/// </summary>
		public void SystemInventoryChanged(object sender)
		{
		    // The null check avoids a NullReferenceException when nothing is subscribed; the event
		    // arguments carry no data.
		    if (this.OnSystemInventoryChanged != null)
		    {
		        this.OnSystemInventoryChanged(sender, new EventArgs());
		    }
		}
		
		/// <summary>
		/// Signals a download filter change 
		/// </summary>
		public static void DownloadFilterChanged(Object sender)
		{
		    // Static event, so every subscriber receives calls made from any source, whichever
		    // instance it came from.
		    if (MainViewModelBase.OnDownloadFilterChanged != null)
		    {
		        MainViewModelBase.OnDownloadFilterChanged(sender, new System.EventArgs());
		    }
		}
		
		/// <summary>
		/// Signals Advanced Driver Restore is available
		/// </summary>
		public static void AdvancedDriverRestoreIsAvailableChanged(Object sender)
		{
		    if (MainViewModelBase.OnAdvancedDriverRestoreIsAvailableChanged != null)
		    {
		        MainViewModelBase.OnAdvancedDriverRestoreIsAvailableChanged(sender, new System.EventArgs());
		    }
		}

        #region LaunchSettings

		/// <summary>
		/// LaunchSettings Command
		/// </summary>
		public ICommand SettingsCommand
		{
			get
			{
				// Created once and reused, so every binding shares the same command and its
				// can-execute check.
				if (_settingsCmd == null)
				{
					_settingsCmd = new DelegateCommand(DoLaunchSettings, CanLaunchSettings);
				}
				return _settingsCmd;
			}
		}

		/// <summary>
		/// Launches settings
		/// </summary>
		public static void LaunchSettings()
		{
			MainViewModelBase.DoLaunchSettings();
		}

		private static void DoLaunchSettings()
		{
			
			// The password-reveal options are switched off before the modal dialog opens;
			// ShowDialog blocks until the settings window closes.
			App.IsRunningUnattended = false;
			App.Current.ViewModelLocator.BIOSSettingsViewModel.EnableShowPassword(false);
			App.Current.ViewModelLocator.ProxySettingsViewModel.EnableShowPassword(false);

			SettingsView settings = new SettingsView();
			settings.ShowDialog();
		}

		private static bool CanLaunchSettings()
		{
			// Settings cannot be launched while an update operation is in progress.
			return !App.Current.ViewModelLocator.UpdateViewModel.IsUpdateOperationInProgress;
		}

		#endregion


		#region ApplicationError
		
		/// <summary>
		/// Displays application error 
		/// </summary>
		/// <param name="type">Error type</param>
		/// <param name="alert">Whether to show alert</param>
		public void ApplicationError(ApplicationErrorType type = ApplicationErrorType.Default, bool alert = true)
		{
			try
			{
				// A fatal error selects the fatal resource keys, and any other type uses the
				// general ones. FindResource throws on a missing key; that is caught and logged.
				string resKey = (type == ApplicationErrorType.FatalError) ? "localLogApplicationFatalError" : "localLogApplicationError";
				string logMessage = (string)App.Current.FindResource(resKey);
				// Fatal errors show the box even when alert is false, but only while a main window
				// exists.
				if (alert || type == ApplicationErrorType.FatalError)
				{
					if (App.Current.MainWindow != null)
					{
						string messageKey = (type == ApplicationErrorType.FatalError) ? "localFatalApplicationError" : "localApplicationActionError";
						string message = (string)App.Current.FindResource(messageKey);
                        Torritix_MessageBox.Show(logMessage, message, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
				}
			}
			catch (Exception ex)
			{
				MainViewModelBase._logger.Error("Application Error exception", ex);
			}
			finally
			{
				if (type == ApplicationErrorType.FatalError)
				{
					try
					{
                        // The finally block runs even after a logged failure, so a fatal error
                        // still ends the app with exit code 2.
                        App.Current.Shutdown(2);
                    }
					catch (Exception ex)
					{
						MainViewModelBase._logger.Error("Application Error exception", ex);
					}
				}
			}
		}

		#endregion

        private void MainWindow_ContentRendered(object sender, EventArgs e)
        {
			// Unsubscribes first, so this handler runs only for the first render.
			App.Current.MainWindow.ContentRendered -= this.MainWindow_ContentRendered;
            if ((bool)DCUCfg.ShowSetupPopup)
            {
				// Queued at Loaded priority, so the setup dialog opens after the current render
				// work and after the main window takes focus.
				Dispatcher.CurrentDispatcher?.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
				{
					App.Current.MainWindow?.Focus();

					var setupWindow = new SetupView();
					setupWindow?.ShowDialog();
				}));
			}
        }

        #region Data Members

        private DelegateCommand _settingsCmd;

        #endregion
    }
}
