using Torritix.App.Core;
using ServiceAccessor = Torritix.App.Core.ServiceAccessor;
using Torritix.App.Core.Configuration;
using Torritix.Obviria;
using Torritix.Obviria.Update;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.RALTARIO.CLI;
using Torritix.RALTARIO.CLI.Log;
using System;
using System.Linq;
using System.Threading;

/// <summary>
/// Driver Install Console.
/// </summary>
namespace Torritix.RALTARIO.CLI.Operations
{
  public class DriverInstallConsole : IConsoleProcess
  {
    #region Constants

    private const string MSG_APP_ERROR = "Advanced Driver Restore action ended due to an unknown error.";

    #endregion
    private UpdateCliModel _updateCliModel;

    protected int _numberOfInstallSuccessful;
    protected int _numberOfInstallFailed;
    protected int _numberOfInstallDrivers;

    private bool _rebootConsent = false;
    private Uri _cabPath;

    private DateTime _lastSystemBootUpTime = DateTime.Now.ToUniversalTime();
    private DateTime _lastSystemReboot = DateTime.Now.ToUniversalTime();

    /// <summary>
    /// Perform Step #3: Select & Install Driver Updates
    /// Check for Updates: Start / Stop
    /// Example 1: TorritixCommandUpdate.exe -driverinstall
    /// </summary>
    public DriverInstallConsole(Uri systemDriverCabPath = null, bool rebootConsent = false)
    {

#if DEBUG
      CliLog.LogDebug("Executing...", this);
#endif

      IsRunning = false;
      _updateCliModel = new UpdateCliModel();
      _cabPath = systemDriverCabPath;
      _rebootConsent = rebootConsent;
    }

    public bool IsRunning
    {
      get;
      private set;
    }

    /// <summary>
    /// Run Driver Install operation.
    /// </summary>
    public void Run()
    {

#if DEBUG
      CliLog.LogDebug("Executing...", this);
#endif

      IsRunning = true;

      Program.ShowWorkingIndicator();

      try
      {
        DoDriverRestore();

        while (IsRunning)
        {

#if DEBUG
          CliLog.LogDebug("Waiting until driver download completes.", this);
#endif

          // Keep us in the loop while the install completes.
          Thread.Sleep(1250);
        }
      }
      catch (Exception ex)
      {
        // Unknown application error.
        CliLog.LogDebug("An exception has occurred.", ex);
        Program.ReturnCode = ReturnCodes.FatalError;
      }
    }

    /// <summary>
    /// Driver Restore driver
    /// </summary>
    private void DoDriverRestore()
    {

#if DEBUG
      CliLog.LogDebug("Executing...", this);
#endif

      try
      {
        String lastRebootTime = DCUCfg.RequiredRebootPending;
        _lastSystemBootUpTime = ServiceAccessor.WindowsManagement.LastRebootTime();

        if (lastRebootTime == _lastSystemBootUpTime.ToString())
        {
          CliLog.LogInfo("Previous updates require a reboot to complete. Once the system restarts you can continue checking for more updates.", false, true);
          Program.ReturnCode = ReturnCodes.RebootPendingError;
          IsRunning = false;
          return;
        }

        bool isFirstInvoke = true;

        while (_updateCliModel.CheckIfServiceBusy(isFirstInvoke))
        {
          if (isFirstInvoke)
          {
            isFirstInvoke = false;
            CliLog.LogInfo(string.Format("{0} is busy. Waiting for service to be available...", "TorritixClientManagementService"), false, true);
          }
        }

        if (_updateCliModel.CheckIfServiceBusy(false) == false)
        {
          CliLog.LogInfo("Advanced Driver Restore operation started...", false, true);
          if (_cabPath == null)
          {
            if (false == (bool)Settings.AdvancedDriverRestore.IsCabSourceTorritix)
            {
              string cabSourcePath = Settings.AdvancedDriverRestore.CabPath;
              if (!String.IsNullOrEmpty(cabSourcePath))
              {
                _updateCliModel.SystemDriverCabPath = new Uri(cabSourcePath);
              }
            }
          }
          else
          {
            _updateCliModel.SystemDriverCabPath = _cabPath;
          }
          _updateCliModel.RebootConsent = _rebootConsent;
          UpdateCliModel.CancelWaitsForService = true;

          // Perform driver restore
          _updateCliModel.DriverRestore(DoDriverRestore_Complete, DoDriverRestore_Failed, DoDriverRestore_Cancellation);
        }
        else
        {
          // Service became busy again; wait for it and try once more.
          DoDriverRestore();
        }
      }
      catch (Exception ex)
      {
        DoDriverRestore_Failed(ex);
      }
    }

    /// <summary>
    /// Driver Install operation failed.
    /// </summary>
    /// <param name="ex"></param>
    private void DoDriverRestore_Failed(Exception ex)
    {
#if DEBUG
      CliLog.LogDebug("Executing...", this);
#endif

      string remoteRepoURI;
      if (null != ex.InnerException &&
        RemoteDownloadException.IsRemoteDownloadException(ex, out remoteRepoURI))
      {
        CliLog.LogInfo("A problem occurred attempting to connect to your network. Please check your network settings and try again.", true, true);
        Program.ReturnCode = ReturnCodes.DriverInstallDownloadError;
      }
      else if (null != ex.InnerException &&
        InvalidDriverPackageException.IsInvalidDriverPackageException(ex, out _))
      {
        CliLog.LogInfo("The specified CAB file is invalid.", false, true);
        Program.ReturnCode = ReturnCodes.DriverInstallDriverCabPathValidationError;
      }
      else
      {
        CliLog.LogDebug(ex.Message, ex);
        CliLog.LogInfo(MSG_APP_ERROR, false, true);
        Program.ReturnCode = ReturnCodes.FatalError;
      }

      IsRunning = false;
    }

    /// <summary>
    /// Driver Install operation has completed
    /// </summary>
    private void DoDriverRestore_Complete(DriverRestoreApplyResult driverRestoreResult)
    {

#if DEBUG
      CliLog.LogDebug("Executing...", this);
#endif

      try
      {
        if (Program.IsCancellationRequested)
        {
          Program.ReturnCode = ReturnCodes.Normal;
          IsRunning = false;
          return;
        }

        if (driverRestoreResult == null || driverRestoreResult.UpdatedDriverList == null)
        {
          CliLog.LogInfo("Unable to retrieve the installation results.", false, true);

          Program.ReturnCode = ReturnCodes.DriverInstallRetrieveInstallationResultsError;
          IsRunning = false;
          return;
        }

        // Reset counters
        _numberOfInstallSuccessful = 0;
        _numberOfInstallFailed = 0;
        _numberOfInstallDrivers = driverRestoreResult.UpdatedDriverList.Count;

        foreach (var r in driverRestoreResult.UpdatedDriverList)
        {
          if (r.IsCompleted || r.IsInstalled)
          {
            _numberOfInstallSuccessful++;
          }
          else
          {
            _numberOfInstallFailed++;
          }
        }

        CliLog.LogInfo(string.Format("{0} of {1} successfully installed. {2} updates failed to install.", _numberOfInstallSuccessful, _numberOfInstallDrivers, _numberOfInstallFailed), false, true);
        if (_numberOfInstallSuccessful > 0)
        {
          Settings.AdvancedDriverRestore.IsAdvancedDriverRestoreEnabled = false;
          CliLog.LogDebug("Advanced Driver Restore feature has been disabled.", null);
          bool reboot = driverRestoreResult.UpdatedDriverList.Any(x => x.IsRebootRequired);
          if (reboot == true)
          {
            DCUCfg.RequiredRebootPending = _lastSystemBootUpTime.ToString();
          }

          CliLog.LogInfo(reboot ? "Install Success: Reboot required." : "Install Success.", false, true);
          Program.ReturnCode = reboot ? ReturnCodes.RebootRequired : ReturnCodes.Normal;
          Program.CanDoReboot = (reboot && _rebootConsent);
        }
        else
        {
          CliLog.LogInfo("Advanced Driver Restore process has failed driver installation.", false, true);
          Program.ReturnCode = ReturnCodes.DriverInstallFailInstallationError;
        }
        IsRunning = false;
      }
      catch (Exception ex)
      {
        CliLog.LogDebug(ex.Message, ex);
        CliLog.LogInfo(MSG_APP_ERROR, false, true);
        Program.ReturnCode = ReturnCodes.FatalError;
        IsRunning = false;
      }
    }

    /// <summary>
    /// Driver Install operation cancelled.
    /// </summary>
    /// <param name="cancelEx"></param>
    private void DoDriverRestore_Cancellation(Exception cancelEx)
    {
#if DEBUG
      CliLog.LogDebug("Executing...", this);
#endif

      CliLog.LogInfo("The driver install operation was canceled.", false, true);
      Program.ReturnCode = ReturnCodes.DriverInstallCancelledError;

      IsRunning = false;
    }
  }
}
