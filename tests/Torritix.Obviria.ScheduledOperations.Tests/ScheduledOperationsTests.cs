/*
 * Tests how ScheduledOperationsService.GetAction turns an expired scheduler event into a run, and
 * that an expired reboot event reaches the simulated device. Events under the CLI name map by
 * automation mode, while the service's events 100 and 101 give Reboot and InstallPendingUpdates.
 * The second class shares a ServiceFixture and restarts it so that the scheduler fires an event
 * registered a second earlier.
 */
using System;
using System.IO;
using System.Threading;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.UserSettings.Configuration.Constants;
using Torritix.Tests.Shared;
using Xunit;

namespace Torritix.Obviria.ScheduledOperations.Tests
{
    public class ScheduledActionTests
    {
        private const string CLI = "Torritix Command | Update CLI";
        private const string SERVICE = "Torritix Client Management Service";

        /// <summary>
        /// CLI event 1 maps both Notify and DetermineUpdates to Scan, and CLI event 2 gives None
        /// whatever the mode.
        /// </summary>
        [Theory]
        [InlineData(CLI, 1, AutomationModes.Notify, ScheduledAction.Scan)]
        [InlineData(CLI, 1, AutomationModes.DetermineUpdates, ScheduledAction.Scan)]
        [InlineData(CLI, 1, AutomationModes.Download, ScheduledAction.Download)]
        [InlineData(CLI, 1, AutomationModes.Apply, ScheduledAction.Apply)]
        [InlineData(SERVICE, 100, AutomationModes.Apply, ScheduledAction.Reboot)]
        [InlineData(SERVICE, 101, AutomationModes.Apply, ScheduledAction.InstallPendingUpdates)]
        [InlineData(CLI, 2, AutomationModes.Apply, ScheduledAction.None)]
        public void AnExpiredEventLeadsToTheRunItWasRegisteredFor(string appID, int eventID, AutomationModes mode, ScheduledAction action)
        {
            Assert.Equal(action, ScheduledOperationsService.GetAction(appID, eventID, ScheduleModeOption.Weekly, mode));
        }

        [Fact]
        public void AClientsEventRunsNothingInManualMode()
        {
            // Manual schedule mode stops the client's event but not the service's reboot event.
            Assert.Equal(ScheduledAction.None, ScheduledOperationsService.GetAction(CLI, 1, ScheduleModeOption.Manual, AutomationModes.Apply));
            Assert.Equal(ScheduledAction.Reboot, ScheduledOperationsService.GetAction(SERVICE, 100, ScheduleModeOption.Manual, AutomationModes.Apply));
        }
    }

    public class ScheduledRebootTests : IClassFixture<ServiceFixture>
    {
        private readonly ServiceFixture _Service;

        public ScheduledRebootTests(ServiceFixture service)
        {
            _Service = service;
        }

        [Fact]
        public void AnExpiredRebootEventIsRecordedByTheDevice()
        {
            using (var scheduler = Scheduler.Scheduler.GetScheduler(ServiceCfg.UpdateScheduler.SchedulerStorageFullPath))
            {
                // The using block closes this scheduler before the service restarts and opens the
                // same storage file.
                scheduler.RegisterOneTimeEvent(ClientApplicationInfo.GetAppInfo().Name, 100, DateTime.Now.AddSeconds(1));
            }
            // The scheduler fires the events that expired while it was stopped a second after it starts.
            _Service.Restart();
            Assert.True(SpinWait.SpinUntil(() => File.ReadAllText(_Service.MachineFile).Contains("<Reboot "), 30000));
        }
    }
}
