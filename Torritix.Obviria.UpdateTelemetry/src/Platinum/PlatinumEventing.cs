/*
 * Builds telemetry events for the update engine, stamps each with the application's name and
 * version, and passes it to the one provider made in the constructor. The provider exists only
 * when the user consented and its creation did not throw. Each Send uses a null-conditional call,
 * so with no provider the event is not even built. Dispose releases the provider when there is
 * one.
 */
using System;
using System.IO;
using System.Net;
using Torritix.Obviria.Logger;
using Torritix.Obviria.UpdateTelemetry.Telemetry;

namespace Torritix.Obviria.UpdateTelemetry.Platinum
{
    /// <summary>
    /// Sends the update engine's events for one application through a PlatinumProvider. Without
    /// the user's consent no provider is made and every Send does nothing; a provider that cannot
    /// be made (its client or Quartz missing) is logged and leaves telemetry off too.
    /// </summary>
    public class PlatinumEventing : IDisposable
    {
        /// <summary>
        /// The endpoint given to the provider's configuration.
        /// </summary>
        private const string WebSvcEndPoint = "https://tm-sdk.platinumai.net";

        private static readonly ILog _Logger = LogManager.GetLogger(typeof(PlatinumEventing));
        /// <summary>
        /// Name and version are stored before the consent check but are read only by Stamp, which
        /// runs only when a provider exists.
        /// </summary>
        private readonly string _AppName;
        private readonly string _AppVersion;
        /// <summary>
        /// Null when consent was withheld or the constructor's try block threw; every Send and
        /// Dispose tests it before use.
        /// </summary>
        private readonly PlatinumProvider _Provider;

        /// <param name="holdingDirectory">The folder the client keeps its queue in; made when missing.</param>
        /// <param name="hasUserGivenConsent">Nothing is sent without it.</param>
        /// <param name="timeout">Seconds the client may take to reach the service.</param>
        public PlatinumEventing(string appName, string appVersion, string holdingDirectory, WebProxy proxy, bool hasUserGivenConsent, int timeout)
        {
            _AppName = appName;
            _AppVersion = appVersion;
            if (!hasUserGivenConsent)
            {
                // Returning here leaves _Provider null, which turns every later call into a no-op.
                return;
            }

            try
            {
                // Creating a folder that already exists is not an error. A bad path or denied
                // access throws into the catch below and leaves telemetry off.
                Directory.CreateDirectory(holdingDirectory);
                _Provider = new PlatinumProvider(new PlatinumConfiguration
                {
                    ApiKey = string.Empty,
                    SecretKey = string.Empty,
                    WebSvcEndPoint = WebSvcEndPoint,
                    Timeout = timeout,
                    ApplicationVersion = appVersion,
                    UserProxy = proxy
                });
            }
            catch (Exception exception)
            {
                // The failure is only logged. The object stays usable, with _Provider null.
                _Logger.Warn("Eventing: the telemetry client could not be started", exception);
            }
        }

        public void SendUpdateStartedEvent(string componentId, string componentType, string releaseId, string version)
        {
            // When _Provider is null, the arguments are not evaluated, so neither the event nor
            // Stamp runs.
            _Provider?.Send(Stamp(new UpdateStarted(componentId, componentType, releaseId, version)));
        }

        public void SendUpdateCompletedEvent(string componentId, string componentType, string releaseId, string version, string exitCode, string message)
        {
            _Provider?.Send(Stamp(new UpdateCompleted(componentId, componentType, releaseId, version, exitCode, message)));
        }

        public void SendUpdateFailedEvent(string componentId, string componentType, string releaseId, string version, string exitCode, string message)
        {
            _Provider?.Send(Stamp(new UpdateFailed(componentId, componentType, releaseId, version, exitCode, message)));
        }

        public void SendDownloadStartedEvent(string url, string fileName, string releaseId)
        {
            _Provider?.Send(Stamp(new DownloadStarted(url, fileName, releaseId)));
        }

        public void SendDownloadCompletedEvent(string fileName, string hash, string releaseId, string url)
        {
            _Provider?.Send(Stamp(new DownloadCompleted(fileName, hash, releaseId, url)));
        }

        public void SendDownloadFailedEvent(string error, string hash, string fileName, string fileSize, string releaseId, string url)
        {
            _Provider?.Send(Stamp(new DownloadFailed(error, hash, fileName, fileSize, releaseId, url)));
        }

        public void SendRingIdAssignedEvent(string ringId)
        {
            _Provider?.Send(Stamp(new RingIdAssigned(ringId)));
        }

        public void SendApplicationOneTimePing()
        {
            _Provider?.Send(Stamp(new ApplicationOneTimePing()));
        }

        public void Dispose()
        {
            _Provider?.Dispose();
        }

        /// <summary>
        /// Sets the two values that TelemetryEvent.EventData lists before the event's own fields,
        /// and returns the same instance so it can be passed straight to Send. An empty name or
        /// version makes HasIncompleteData true.
        /// </summary>
        private T Stamp<T>(T telemetryEvent) where T : TelemetryEvent
        {
            telemetryEvent.AppName = _AppName;
            telemetryEvent.AppVersion = _AppVersion;
            return telemetryEvent;
        }
    }
}
