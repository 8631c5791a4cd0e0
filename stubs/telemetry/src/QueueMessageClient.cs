// Stands in for the proprietary telemetry client (Torritix.Pla.P1.MessageClient.dll): see README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Torritix.Pla.P1.MessageClient.Exceptions;

namespace Torritix.Pla.P1.MessageClient
{
    /// <summary>
    /// Keeps each event it is sent as one line of the sent file (TORRITIX_TELEMETRY_FILE, else
    /// the service's telemetry holding folder) instead of sending it to the telemetry service.
    /// A line is written before the call returns, so there is no queue for the schedule to flush.
    /// </summary>
    public class QueueMessageClient : IDisposable
    {
        private const string FileVariable = "TORRITIX_TELEMETRY_FILE";

        private static readonly object _FileSync = new object();
        private readonly MessageClientConfiguration _Configuration;

        private QueueMessageClient(MessageClientConfiguration configuration)
        {
            _Configuration = configuration;
        }

        public delegate void ExceptionEventHandler(object sender, ExceptionReachedEventArgs e);

        public event ExceptionEventHandler ExceptionEvent;

        private static string SentFilePath
        {
            get
            {
                return Environment.GetEnvironmentVariable(FileVariable)
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", "UpdateService", "Telemetry", "sent.log");
            }
        }

        public static QueueMessageClient GetInstance(MessageClientConfiguration configuration, Func<string, string> decryptionCallback)
        {
            return new QueueMessageClient(configuration);
        }

        public void ScheduleStart()
        {
        }

        public void ScheduleStop()
        {
        }

        public void Clear()
        {
        }

        public Task LogEventAsync(string eventTag, List<KeyValuePair<string, string>> message)
        {
            return Keep(eventTag, message.Select(pair => $"{pair.Key}={pair.Value}"));
        }

        public Task HeartbeatAsync()
        {
            return Keep("Heartbeat", new[] { $"ApplicationVersion={_Configuration.ApplicationVersion}" });
        }

        public Task OneTimePingAsync()
        {
            return Keep("OneTimePing", new[] { $"ApplicationVersion={_Configuration.ApplicationVersion}" });
        }

        public void Dispose()
        {
        }

        private static Task Keep(string eventTag, IEnumerable<string> fields)
        {
            try
            {
                var line = string.Join("\t", new[] { DateTime.UtcNow.ToString("o"), eventTag }.Concat(fields));
                lock (_FileSync)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(SentFilePath)));
                    File.AppendAllText(SentFilePath, line + Environment.NewLine);
                }
                return Task.FromResult(true);
            }
            catch (Exception exception)
            {
                var failed = new TaskCompletionSource<bool>();
                failed.SetException(exception);
                return failed.Task;
            }
        }
    }
}
