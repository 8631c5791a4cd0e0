/*
 * Sends update and download telemetry events through a QueueMessageClient built from a
 * PlatinumConfiguration. The constructor copies the settings into a MessageClientConfiguration,
 * obtains the client, subscribes to its exception event and starts its schedule. Each Send then
 * either forwards a complete event's tag and key-value data to LogEventAsync or, if the event is
 * incomplete, only logs it. SdkExceptionHandler shares _client and _clientConfiguration with the
 * senders, and on a proxy setting failure it replaces _client with a new client built without the
 * user proxy. Dispose stops and disposes whichever client is current at that point.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using Torritix.Obviria.Logger;
using Torritix.Obviria.UpdateTelemetry.Proxy.MessageClient;
using Torritix.Obviria.UpdateTelemetry.Proxy.MessageClient.Exceptions;
using Torritix.Obviria.UpdateTelemetry.Telemetry;

namespace Torritix.Obviria.UpdateTelemetry.Platinum
{
    public class PlatinumProvider : ITelemetryProvider
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(LogManager));
        private const string IncompleteMessage = "Cannot send incomplete message.";
        private const string QUARTZ_DLL = "Quartz.dll";
        /// <summary>
        /// Resolved against the application domain's base directory, so Quartz.dll is looked for
        /// beside the application and not in the working directory.
        /// </summary>
        private static string QuartzPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, QUARTZ_DLL);
        /// <summary>
        /// A field initializer runs before the constructor body, so every instance loads this
        /// assembly; if LoadFrom throws, construction fails. Only SdkExceptionHandler uses it, to
        /// look up Quartz exception types by name.
        /// </summary>
        private Assembly QuartzAssembly = Assembly.LoadFrom(QuartzPath);
        private QueueMessageClient _client;
        /// <summary>
        /// Kept after construction because SdkExceptionHandler changes it and reuses it to build a
        /// replacement client.
        /// </summary>
        private MessageClientConfiguration _clientConfiguration;
        public PlatinumProvider(PlatinumConfiguration config)
        {
            this._clientConfiguration = new MessageClientConfiguration
            {
                ApiKey = config.ApiKey,
                ApplicationVersion = config.ApplicationVersion,
                SecretKey = config.SecretKey,
                Timeout = config.Timeout,
                WebSvcEndPoint = config.WebSvcEndPoint
            };

            // When no user proxy is given, UserProxy keeps whatever value
            // MessageClientConfiguration starts with; a supplied proxy is wrapped in
            // ProxySettings.
            if (config.UserProxy != null)
            {
                this._clientConfiguration.UserProxy = new ProxySettings() { Proxy = config.UserProxy };
            }

            // The same GetInstance call, with null as its second argument, is repeated when the
            // proxy is reset.
            this._client = QueueMessageClient.GetInstance(this._clientConfiguration, null);
            // The handler is attached before ScheduleStart, so exceptions raised by the scheduled
            // work once it starts are routed to SdkExceptionHandler.
            this._client.ExceptionEvent += SdkExceptionHandler;
            this._client.ScheduleStart();
        }
        /// <summary>
        /// Send takes a complete event's tag and key-value data and passes them to LogEventAsync.
        /// Because the method is async void, it returns to the caller at the first await, and the
        /// caller gets no task that would show completion or failure.
        /// </summary>
        public async void Send(UpdateStarted updateStarted)
        {
            try
            {
                // An incomplete event never reaches the client; only its GetStateAsString text is
                // logged.
                if (!updateStarted.HasIncompleteData)
                    await this._client.LogEventAsync(updateStarted.EventTag, updateStarted.EventData).ConfigureAwait(false);
                else
                    _Logger.Info(string.Format("Eventing: Cannot send incomplete message {0}", updateStarted.GetStateAsString()));

            }
            catch (Exception ex)
            {
                // Failures from the send are logged at Info level and are not rethrown, so they
                // never reach the caller.
                _Logger.Info("Eventing: Unable to send update started", ex);
            }
        }
        public async void Send(UpdateFailed updateFailed)
        {
            try
            {
                if (!updateFailed.HasIncompleteData)
                    await this._client.LogEventAsync(updateFailed.EventTag, updateFailed.EventData).ConfigureAwait(false);
                else
                    _Logger.Info(string.Format("Eventing: Cannot send incomplete message {0}", updateFailed.GetStateAsString()));
            }
            catch (Exception ex)
            {
                _Logger.Info("Eventing: Unable to send update failed", ex);
            }
        }
        public async void Send(UpdateCompleted updateCompleted)
        {
            try
            {
                if (!updateCompleted.HasIncompleteData)
                    await this._client.LogEventAsync(updateCompleted.EventTag, updateCompleted.EventData).ConfigureAwait(false);
                else
                    _Logger.Info(string.Format("Eventing: Cannot send incomplete message {0}", updateCompleted.GetStateAsString()));
            }
            catch (Exception ex)
            {
                _Logger.Info("Eventing: Unable to send update completed", ex);
            }
        }

        /// <summary>
        /// Unlike the event overloads, this has no completeness check and no event data; it calls
        /// HeartbeatAsync directly.
        /// </summary>
        public async void SendHeartbeat()
        {
            try
            {
                await this._client.HeartbeatAsync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _Logger.Info("Eventing: Unable to send heartbeat", ex);
            }
        }
        /// <summary>
        /// This overload and the ones after it follow the same check-and-forward pattern; only the
        /// event type and the text logged on failure differ.
        /// </summary>
        public async void Send(DownloadStarted downloadStarted)
        {
            try
            {
                if (!downloadStarted.HasIncompleteData)
                    await this._client.LogEventAsync(downloadStarted.EventTag, downloadStarted.EventData).ConfigureAwait(false);
                else
                    _Logger.Info(string.Format("Eventing: Cannot send incomplete message {0}", downloadStarted.GetStateAsString()));
            }
            catch (Exception ex)
            {
                _Logger.Info("Eventing: Unable to send download started", ex);
            }
        }
        public async void Send(DownloadCompleted downloadCompleted)
        {
            try
            {
                if (!downloadCompleted.HasIncompleteData)
                    await this._client.LogEventAsync(downloadCompleted.EventTag, downloadCompleted.EventData).ConfigureAwait(false);
                else
                    _Logger.Info(string.Format("Eventing: Cannot send incomplete message {0}", downloadCompleted.GetStateAsString()));
            }
            catch (Exception ex)
            {
                _Logger.Info("Eventing: Unable to send download completed", ex);
            }
        }
        public async void Send(DownloadFailed downloadFailed)
        {
            try
            {
                if (!downloadFailed.HasIncompleteData)
                    await this._client.LogEventAsync(downloadFailed.EventTag, downloadFailed.EventData).ConfigureAwait(false);
                else
                    _Logger.Info(string.Format("Eventing: Cannot send incomplete message {0}", downloadFailed.GetStateAsString()));
            }
            catch (Exception ex)
            {
                _Logger.Info("Eventing: Unable to send download failed", ex);
            }
        }
        public async void Send(BiosUpdated biosUpdated)
        {
            try
            {
                if (!biosUpdated.HasIncompleteData)
                    await this._client.LogEventAsync(biosUpdated.EventTag, biosUpdated.EventData).ConfigureAwait(false);
                else
                    _Logger.Info(string.Format("Eventing: Cannot send incomplete message {0}", biosUpdated.GetStateAsString()));
            }
            catch (Exception ex)
            {
                _Logger.Info("Eventing: Unable to send BIOS updated", ex);
            }
        }
        public async void Send(RingIdAssigned ringIdAssigned)
        {
            try
            {
                if (!ringIdAssigned.HasIncompleteData)
                    await this._client.LogEventAsync(ringIdAssigned.EventTag, ringIdAssigned.EventData).ConfigureAwait(false);
                else
                    _Logger.Info(string.Format("Eventing: Cannot send incomplete message {0}", ringIdAssigned.GetStateAsString()));
            }
            catch (Exception ex)
            {
                _Logger.Info("Eventing: Unable to send ring id assigned", ex);
            }
        }
        /// <summary>
        /// Unlike SendHeartbeat, this sends an ApplicationHeartbeat event through LogEventAsync, so
        /// it is subject to the completeness check.
        /// </summary>
        public async void Send(ApplicationHeartbeat applicationHeartbeat)
        {
            try
            {
                if (!applicationHeartbeat.HasIncompleteData)
                    await this._client.LogEventAsync(applicationHeartbeat.EventTag, applicationHeartbeat.EventData).ConfigureAwait(false);
                else
                    _Logger.Info(string.Format("Eventing: Cannot send incomplete message {0}", applicationHeartbeat.GetStateAsString()));
            }
            catch (Exception ex)
            {
                _Logger.Info("Eventing: Unable to send application heartbeat", ex);
            }
        }
        public async void Send(ApplicationOneTimePing applicationOneTimePing)
        {
            try
            {
                if (!applicationOneTimePing.HasIncompleteData)
                    await this._client.LogEventAsync(applicationOneTimePing.EventTag, applicationOneTimePing.EventData).ConfigureAwait(false);
                else
                    _Logger.Info(string.Format("Eventing: Cannot send incomplete message {0}", applicationOneTimePing.GetStateAsString()));
            }
            catch (Exception ex)
            {
                _Logger.Info("Eventing: Unable to send application one time ping", ex);
            }
        }

        /// <summary>
        /// Unlike the Send methods, this returns the client's task, so an internal caller can await
        /// the ping and see its exceptions.
        /// </summary>
        internal Task OneTimePing()
        {
            return this._client.OneTimePingAsync();
        }

        /// <summary>
        /// Stops the client's schedule but does not dispose the client.
        /// </summary>
        internal void Stop()
        {
            this._client.ScheduleStop();
        }

        internal void ClearConfig()
        {
            this._client.Clear();
        }

        /// <summary>
        /// Runs on the client's ExceptionEvent and chooses one of three reactions based on the
        /// exact runtime type of ExceptionDetails.
        /// </summary>
        private void SdkExceptionHandler(object sender, ExceptionReachedEventArgs ex)
        {
            // Type names are resolved in the message client and Quartz assemblies and compared for
            // exact equality, so derived exception types do not match. A name that does not
            // resolve gives null, and that comparison fails. When the eventing folder is missing,
            // the handler only stops the schedule.
            if (ex.ExceptionDetails.GetType() == MessageClientConfiguration.MessageClientAssembly.GetType("Torritix.Pla.P1.MessageClient.FolderPathException"))
            {
                this._client.ScheduleStop();
                Trace.WriteLine("Eventing folder path not found.");
            }
            else if ((ex.ExceptionDetails.GetType() == MessageClientConfiguration.MessageClientAssembly.GetType("Torritix.Pla.P1.MessageClient.ProxySettingException")) ||
                     (ex.ExceptionDetails.GetType() == QuartzAssembly.GetType("Quartz.JobExecutionException") &&
                     ex.ExceptionDetails.InnerException?.GetType() == QuartzAssembly.GetType("Quartz.SchedulerException") &&
                     ex.ExceptionDetails.InnerException.InnerException?.GetType() == MessageClientConfiguration.MessageClientAssembly.GetType("Torritix.Pla.P1.MessageClient.ProxySettingException")))
            {
                // This branch matches a ProxySettingException raised directly, or one nested as
                // JobExecutionException wrapping SchedulerException wrapping it. The ?. operators
                // make a missing inner exception fail the match instead of throwing. Recovery
                // stops and clears the current client and then builds, subscribes and starts a new
                // one, so later Send calls use the new client.
                this._client.ScheduleStop();
                this._client.Clear();
                // The proxy is removed from the shared configuration object, so it also stays
                // removed for any later rebuild.
                this._clientConfiguration.UserProxy = null;
                this._client = QueueMessageClient.GetInstance(this._clientConfiguration, null);
                this._client.ExceptionEvent += SdkExceptionHandler;
                this._client.ScheduleStart();
                Trace.WriteLine("Resetting proxy configuration.");
            }
            else
            {
                // Any other exception is only written to trace output, and the client's schedule
                // keeps running.
                Trace.WriteLine(ex.ExceptionDetails);
            }
        }

        /// <summary>
        /// Acts on the current _client, which after a proxy reset is the replacement client and not
        /// the one the constructor created.
        /// </summary>
        public void Dispose()
        {
            this._client.ScheduleStop();
            this._client.Dispose();
        }
    }
}
