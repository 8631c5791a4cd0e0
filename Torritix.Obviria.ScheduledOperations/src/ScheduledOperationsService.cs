using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Torritix.App.Core.ServiceAccessor;
using Torritix.App.Core.UpdateFilters;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Scheduler;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.ServiceShell.ContinualService;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.ServiceShell.Logger;
using Torritix.Obviria.Update;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.UserSettings.Configuration.Constants;

// A driver, so it registers after the service modules whose operations it runs.
[assembly: Module("ScheduledOperations.Principal", "285ac17d-6737-4554-8f80-e712e9b343de", ModuleType.LateDriver)]

namespace Torritix.Obviria.ScheduledOperations
{
    /// <summary>
    /// What the service does when a scheduled event expires.
    /// </summary>
    public enum ScheduledAction
    {
        None,
        Scan,
        Download,
        Apply,
        Reboot,
        InstallPendingUpdates
    }

    /// <summary>
    /// Runs the scheduler (Torritix.Obviria.Scheduler) on the service's store and does what each
    /// expired event was registered for, through the update module as the command line does.
    /// </summary>
    public sealed class ScheduledOperationsService : IContinual
    {
        /// <summary>
        /// The clients' scheduled update event (Torritix.RALTARIO.CLI UpdateConfigureSettings,
        /// Torritix.RALTARIO SettingsViewModelBase).
        /// </summary>
        private const int SCHEDULED_UPDATES_EVENT_ID = 1;

        /// <summary>
        /// The service's own one-time events (Torritix.Obviria.Update.Operations
        /// ScheduledOperationType).
        /// </summary>
        private const int REBOOT_EVENT_ID = 100;
        private const int INSTALL_UPDATES_EVENT_ID = 101;

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(ScheduledOperationsService));

        private IScheduler _Scheduler;

        public Task StartAsync(IProgress<float> progress, CancellationToken cancellationToken)
        {
            _Scheduler = Scheduler.Scheduler.GetScheduler(ServiceCfg.UpdateScheduler.SchedulerStorageFullPath);
            _Scheduler.EventExpired += Scheduler_EventExpired;
            _Scheduler.Start();
            return Task.CompletedTask;
        }

        public Task StopAsync(IProgress<float> progress, CancellationToken cancellationToken)
        {
            _Scheduler?.Dispose();
            _Scheduler = null;
            _Logger.Info("Scheduled operations stopped");
            return Task.CompletedTask;
        }

        public Task ShutdownAsync(IProgress<float> progress, CancellationToken cancellationToken)
        {
            return StopAsync(progress, cancellationToken);
        }

        /// <summary>
        /// The service's own events (ClientApplicationInfo.GetAppInfo) are a reboot or the pending
        /// installs; a client's event is the update run that the automation mode names, and none
        /// in manual mode (-scheduleManual leaves the stored event in place).
        /// </summary>
        public static ScheduledAction GetAction(string appID, int eventID, ScheduleModeOption scheduleMode, AutomationModes automationMode)
        {
            if (appID == ClientApplicationInfo.GetAppInfo().Name)
            {
                return eventID == REBOOT_EVENT_ID ? ScheduledAction.Reboot
                    : eventID == INSTALL_UPDATES_EVENT_ID ? ScheduledAction.InstallPendingUpdates : ScheduledAction.None;
            }
            if (eventID != SCHEDULED_UPDATES_EVENT_ID || scheduleMode == ScheduleModeOption.Manual)
            {
                return ScheduledAction.None;
            }
            switch (automationMode)
            {
                case AutomationModes.Download:
                    return ScheduledAction.Download;
                case AutomationModes.Apply:
                    return ScheduledAction.Apply;
                default:
                    // Notify and DetermineUpdates: the scan's result is left to the notification.
                    return ScheduledAction.Scan;
            }
        }

        /// <summary>
        /// Runs on the scheduler's timer, which skips its ticks until this returns.
        /// </summary>
        private void Scheduler_EventExpired(object sender, SchedulerEventArg e)
        {
            ApplicationInfo applicationInfo = ClientApplicationInfo.GetAppInfo();
            ScheduledAction action = GetAction(e.ScheduledEvent.AppID, e.ScheduledEvent.EventID, Settings.Schedule.ScheduleMode, Settings.Schedule.AutomationMode);
            _Logger.ActivityNormal(applicationInfo.Name, $"Scheduled event {e.ScheduledEvent.EventID} of '{e.ScheduledEvent.AppID}' expired: {action}");
            try
            {
                switch (action)
                {
                    case ScheduledAction.None:
                        break;
                    case ScheduledAction.Reboot:
                        App.Core.ServiceAccessor.WindowsManagement.DoSystemRestart();
                        break;
                    case ScheduledAction.InstallPendingUpdates:
                        InstallPendingUpdates(applicationInfo);
                        break;
                    default:
                        RunUpdates(applicationInfo, action);
                        break;
                }
            }
            catch (Exception exception)
            {
                _Logger.Error($"The scheduled {action} failed", exception);
            }
        }

        /// <summary>
        /// Scans with the stored filter and catalog, then downloads or applies what was found.
        /// </summary>
        private static void RunUpdates(ApplicationInfo applicationInfo, ScheduledAction action)
        {
            new InstanceHandler(applicationInfo).ExecuteClient(client =>
            {
                List<TorritixUpdatePackageInfo> updates = client.GetApplicableUpdatesDataAsync(CancellationToken.None, null, UpdateFilters.GetFilterExpression()).Result?.PdkUpdates;
                if (action == ScheduledAction.Scan || updates == null || updates.Count == 0)
                {
                    return;
                }
                if (action == ScheduledAction.Download)
                {
                    client.DownloadUpdatesAsync(updates, CancellationToken.None, null).Wait();
                }
                else
                {
                    // Consent: the reboot follows Settings.Schedule.RebootWait (-scheduledReboot).
                    client.ApplyUpdatesAsync(updates, CancellationToken.None, true, null).Wait();
                }
            });
        }

        /// <summary>
        /// Applies the packages that Torritix.Obviria.Update.Operations keeps waiting
        /// (PersistentPendingInstallUpdate) for the application that left them.
        /// </summary>
        private static void InstallPendingUpdates(ApplicationInfo applicationInfo)
        {
            PendingInstallUpdatesData pending = null;
            new ServiceHandler<IUpdate>(ServiceFactoryPool.Get("Update.Principal")).ExecuteCommand(update => pending = update.GetPendingInstallUpdates(applicationInfo), 3);
            if (pending?.PendingInstallUpdates?.Count > 0)
            {
                new InstanceHandler(pending.ApplicationInfo ?? applicationInfo).ExecuteClient(client =>
                    client.ApplyUpdatesAsync(pending.PendingInstallUpdates, CancellationToken.None, true, null).Wait());
            }
        }
    }
}
