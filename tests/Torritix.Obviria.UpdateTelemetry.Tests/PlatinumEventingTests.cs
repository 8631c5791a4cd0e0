/*
 * Checks that PlatinumEventing writes events to the file named by TORRITIX_TELEMETRY_FILE only
 * when its fifth constructor argument, consent, is true.
 */
using System;
using System.IO;
using Torritix.Obviria.UpdateTelemetry.Platinum;
using Xunit;

public class PlatinumEventingTests
{
    [Fact]
    public void EventsReachTheClientOnlyWithConsent()
    {
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        var sentFile = Path.Combine(folder, "sent.log");
        Environment.SetEnvironmentVariable("TORRITIX_TELEMETRY_FILE", sentFile);

        using (var eventing = new PlatinumEventing("App", "1.0", folder, null, false, 60))
        {
            eventing.SendDownloadStartedEvent("http://127.0.0.1/a.exe", "a.exe", "R1");
        }
        // Without consent nothing is written, and the file is not even created.
        Assert.False(File.Exists(sentFile));

        using (var eventing = new PlatinumEventing("App", "1.0", folder, null, true, 60))
        {
            eventing.SendDownloadStartedEvent("http://127.0.0.1/a.exe", "a.exe", "R1");
            eventing.SendRingIdAssignedEvent(null);
        }
        var lines = File.ReadAllLines(sentFile);
        // Only the download event is written; the ring ID event with null adds no line.
        Assert.Single(lines);
        Assert.EndsWith("\tDownloadStarted\tAppName=App\tAppVersion=1.0\tUrl=http://127.0.0.1/a.exe\tFileName=a.exe\tReleaseId=R1", lines[0]);
        Directory.Delete(folder, true);
    }
}
