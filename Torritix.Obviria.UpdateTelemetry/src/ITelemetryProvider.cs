/*
 * Declares what a telemetry backend must offer: one Send overload for each update, download, BIOS,
 * ring and application event type, a heartbeat with no event argument, and disposal through
 * IDisposable.
 */
using System;
using Torritix.Obviria.UpdateTelemetry.Telemetry;

namespace Torritix.Obviria.UpdateTelemetry
{
    public interface ITelemetryProvider : IDisposable
    {
        void Send(UpdateStarted updateStarted);
        void Send(UpdateFailed updateFailed);
        void Send(UpdateCompleted updateCompleted);
        void SendHeartbeat();
        void Send(DownloadStarted downloadStarted);
        void Send(DownloadCompleted downloadCompleted);
        void Send(DownloadFailed downloadFailed);
        void Send(BiosUpdated biosUpdated);
        void Send(RingIdAssigned ringIdAssigned);
        void Send(ApplicationHeartbeat applicationHeartbeat);
        void Send(ApplicationOneTimePing applicationOneTimePing);
    }
}
