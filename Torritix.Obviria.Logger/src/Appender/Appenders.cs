using System.Collections.Generic;
using System.Text;
using Torritix.Obviria.Logger.Filter;
using Torritix.Obviria.Logger.Layout;

namespace Torritix.Obviria.Logger.Appender
{
    /// <summary>
    /// Where events go. With no filter, every event is written.
    /// </summary>
    public abstract class LogAppender
    {
        public LogLayout Layout { get; set; }

        public IList<LogFilter> FilterList { get; } = new List<LogFilter>();

        internal abstract log4net.Appender.AppenderSkeleton CreateAppender();

        internal log4net.Appender.IAppender Build()
        {
            var appender = CreateAppender();

            appender.Layout = Layout?.CreateLayout();

            foreach (var filter in FilterList)
            {
                appender.AddFilter(filter.CreateFilter());
            }

            // The filters accept; an event that none accepts is dropped.
            if (FilterList.Count > 0)
            {
                appender.AddFilter(new log4net.Filter.DenyAllFilter());
            }

            appender.ActivateOptions();

            return appender;
        }
    }

    /// <summary>
    /// Writes to System.Diagnostics.Debug (an attached debugger).
    /// </summary>
    public class DebugAppender : LogAppender
    {
        internal override log4net.Appender.AppenderSkeleton CreateAppender()
        {
            return new log4net.Appender.DebugAppender();
        }
    }

    /// <summary>
    /// Appends to File. The layout's header (XmlLayout's root start tag) is written only into an
    /// empty file.
    /// </summary>
    public class FileAppender : LogAppender
    {
        public string File { get; set; }

        public LockingModelBase LockingModel { get; set; }

        public Encoding Encoding { get; set; }

        internal override log4net.Appender.AppenderSkeleton CreateAppender()
        {
            var appender = new HeaderOnceFileAppender();
            Apply(appender);
            return appender;
        }

        internal void Apply(log4net.Appender.FileAppender appender)
        {
            appender.File = File;
            appender.AppendToFile = true;
            if (LockingModel != null) appender.LockingModel = LockingModel.CreateLockingModel();
            if (Encoding != null) appender.Encoding = Encoding;
        }

        internal static bool IsEmpty(string path)
        {
            var file = new System.IO.FileInfo(path);
            return !file.Exists || file.Length == 0;
        }

        public abstract class LockingModelBase
        {
            internal abstract log4net.Appender.FileAppender.LockingModelBase CreateLockingModel();
        }

        /// <summary>
        /// Opens the file only while writing an event.
        /// </summary>
        public class MinimalLock : LockingModelBase
        {
            internal override log4net.Appender.FileAppender.LockingModelBase CreateLockingModel()
            {
                return new log4net.Appender.FileAppender.MinimalLock();
            }
        }

        /// <summary>
        /// Keeps the file open and serialises writers through a named mutex.
        /// </summary>
        public class InterProcessLock : LockingModelBase
        {
            internal override log4net.Appender.FileAppender.LockingModelBase CreateLockingModel()
            {
                return new log4net.Appender.FileAppender.InterProcessLock();
            }
        }

        private sealed class HeaderOnceFileAppender : log4net.Appender.FileAppender
        {
            protected override void WriteHeader()
            {
                if (IsEmpty(File)) base.WriteHeader();
            }
        }
    }

    /// <summary>
    /// A FileAppender that, once File reaches MaxFileSize, renames it to File.1 (File.1 to File.2,
    /// ...) and starts a new file, keeping at most MaxFileCount files in all.
    /// </summary>
    public class RollingFileAppender : FileAppender
    {
        public enum RollingMode
        {
            Size
        }

        public RollingMode RollingStyle { get; set; } = RollingMode.Size;

        public SizeUnit MaxFileSize { get; set; } = (SizeUnit)10485760L;

        public int MaxFileCount { get; set; } = 1;

        internal override log4net.Appender.AppenderSkeleton CreateAppender()
        {
            var appender = new HeaderOnceRollingFileAppender
            {
                RollingStyle = log4net.Appender.RollingFileAppender.RollingMode.Size,
                MaxFileSize = MaxFileSize.Bytes,
                MaxSizeRollBackups = MaxFileCount - 1,
                StaticLogFileName = true
            };
            Apply(appender);
            return appender;
        }

        private sealed class HeaderOnceRollingFileAppender : log4net.Appender.RollingFileAppender
        {
            protected override void WriteHeader()
            {
                if (IsEmpty(File)) base.WriteHeader();
            }
        }
    }
}
