using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Threading;
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.Scheduler.Storage
{
    /// <summary>
    /// This defines the EventNode class
    /// </summary>
    [Serializable]
    public sealed class EventNode
    {
        public String AppID { get; set; }

        public Int32 EventID { get; set; }

        public Int32 Hour { get; set; }
        
        public Int32 Minute { get; set; }

        public Int32 Second { get; set; }

        public RecurrenceType RecurrenceType { get; set; }

        public DateTime? ExactTime { get; set; }

        public int? DayInterval { get; set; }

        public int? Day { get; set; }

        public DayOfWeek? DayOfWeek { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime? LastTriggeredTime { get; set; }
    }

    /// <summary>
    /// This defines the TorritixSchedulerXml class
    /// </summary>
    [Serializable]
    public sealed class TorritixSchedulerXml
    {
        [XmlArray("EventList"),
            XmlArrayItem(typeof(EventNode), ElementName = "Event")]
        public List<EventNode> EventList { get; set; }
    }

    /// <summary>
    /// This defines the EventStoreXml class
    /// </summary>
    internal class EventStoreXml : IEventStore
    {
        private String _filePath;

        private Mutex _fileLock;

        private static FileSystemWatcher _fileWatcher;

        private const Int32 MAX_READ_RETRIES = 50;

        private const Int32 READ_DELAY = 100;

        private const Int32 WATCH_WINDOW = 1000;

        private Timer _fileWatchTimer;

        private ILog _Logger = LogManager.GetLogger(typeof(EventStoreXml));

        /// <summary>
        /// Data modified event handler 
        /// </summary>
        public event System.EventHandler DataModified;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="file"></param>
        public EventStoreXml(String file)
        {
            _filePath = file;

            // Since the file path will contain the directory path then use it to generated a unique name
            String uniqueName = _filePath.Replace(@"\", "_").Replace(@":", "_").Replace(@"/", "_");
            
            // Named mutex shared by every process using the same file path, serialising reads,
            // writes and reloads across processes.
            _fileLock = new Mutex(false, String.Format( @"Global\{0}", uniqueName ) );
        }

        /// <summary>
        /// Load or create a list of events
        /// </summary>
        /// <returns></returns>
        public List<IScheduledEvent> LoadOrCreate()
        {
            _Logger.Debug(String.Format("LoadOrCreate [{0}]", _filePath));

            try
            {
                List<IScheduledEvent> result = new List<IScheduledEvent>();

                LockFile();

                if (File.Exists(_filePath))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(TorritixSchedulerXml));
                    
                    StreamReader reader = null;

                    Exception failure = null;
                    // Opening retries up to 50 times, 100 ms apart, about 5 s, because another
                    // process may briefly hold the file open.
                    for (int retry = 0; reader == null && retry < EventStoreXml.MAX_READ_RETRIES; ++retry)
                    {
                        try
                        {
                            reader = new StreamReader(_filePath);
                        }
                        catch (IOException e)
                        {
                            failure = e;
                        }
                        catch( Exception e)
                        {
                            failure = e;

                            // If its not an IOException then no need to retry
                            break;
                        }
                        
                        if (reader == null)
                        {
                            // Either the directory doesn't exist yet or an exception occurred opening the file so wait a bit 
                            Thread.Sleep(EventStoreXml.READ_DELAY);
                        }
                    }

                    if (reader == null)
                    {
                        if (failure != null)
                        {
                            // we failed to read the file and we have the exception that caused it
                            throw failure;
                        }
                        else
                        {
                            // we failed to read the file and we DO NOT have the exception that caused it, so just make one up
                            throw new IOException(String.Format("Unable to open the schedule file {0}", _filePath));
                        }
                    }

                    using (reader)
                    {
                        var destinationData = (TorritixSchedulerXml)serializer.Deserialize(reader);

                        // A missing EventList element leaves this null and the loop throws, which
                        // is logged and rethrown to the caller.
                        foreach (EventNode nodeInfo in destinationData.EventList)
                        {
                            ScheduledEvent regInfo = new ScheduledEvent()
                            {
                                AppID = nodeInfo.AppID,
                                EventID = nodeInfo.EventID,
                                RecurrenceType = nodeInfo.RecurrenceType,
                                ExactTime = nodeInfo.ExactTime,
                                TimeOfDay = new TimeSpan(nodeInfo.Hour, nodeInfo.Minute, nodeInfo.Second),
                                DayInterval = nodeInfo.DayInterval,
                                Day = nodeInfo.Day,
                                DayOfWeek = nodeInfo.DayOfWeek,
                                CreatedTime = nodeInfo.CreateTime,
                                LastTriggeredTime = nodeInfo.LastTriggeredTime,
                            };

                            result.Add(regInfo);
                        }
                        reader.Close();
                    }

                    _Logger.Debug(String.Format("{0} events loaded.", result.Count));
                }
                else
                {
                    _Logger.Debug("Create new events file.");
                    result = new List<IScheduledEvent>();
                    // An absent file is created empty here while the mutex is still held; the
                    // mutex lets the same thread enter again in Save.
                    Save(result);
                }

                return result;
            }
            catch (Exception ex)
            {
                _Logger.Debug(ex.Message, ex);
                _Logger.Warn("Unable to update the schedule after it was modified");
                throw;  // Propagate the error
            }
            finally
            {
                UnlockFile();
            }
        }

        /// <summary>
        /// Save to file
        /// </summary>
        /// <param name="listToSave"></param>
        public void Save(List<IScheduledEvent> listToSave)
        {
            _Logger.Debug(String.Format("Event store save to [{0}]", _filePath));

            // Only suppresses events when this store's own watcher covers the file's directory;
            // the watcher is static and shared by all instances.
            bool SuppressDataModifiedExceptionLogging = (DataModified != null) && 
                                                        (_fileWatcher != null) && _fileWatcher.Path.Equals(Path.GetDirectoryName(_filePath));

            try
            {
                LockFile();

                // Potentially suppress change notifications caused by our own write to the store
                if (SuppressDataModifiedExceptionLogging)
                {
                    // Important to disable the file watcher so it won't report an update is available because we just updated it
                    _fileWatcher.EnableRaisingEvents = false;          
                }

                TorritixSchedulerXml data = new TorritixSchedulerXml();

                List<EventNode> list = new List<EventNode>();
                foreach (IScheduledEvent tmp in listToSave)
                {
                    EventNode node = new EventNode()
                    {
                        AppID = tmp.AppID,
                        EventID = tmp.EventID,
                        RecurrenceType = tmp.RecurrenceType,
                        ExactTime = tmp.ExactTime,
                        Hour = tmp.TimeOfDay.Hours,
                        Minute = tmp.TimeOfDay.Minutes,
                        Second = tmp.TimeOfDay.Seconds,
                        DayInterval = tmp.DayInterval,
                        Day = tmp.Day,
                        DayOfWeek = tmp.DayOfWeek,
                        CreateTime = tmp.CreatedTime,
                        LastTriggeredTime = tmp.LastTriggeredTime,
                    };
                    list.Add(node);
                }
                data.EventList = list;

                XmlSerializer serializer = new XmlSerializer(typeof(TorritixSchedulerXml));

                // The whole document is written beside the store and then takes its place, so a
                // failed serialization or write (a full disk) leaves the stored events as they were.
                String tempPath = _filePath + ".tmp";
                using (FileStream writerOled = new FileStream(tempPath, FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    serializer.Serialize(writerOled, data);
                }

                if (File.Exists(_filePath))
                {
                    File.Replace(tempPath, _filePath, null);
                }
                else
                {
                    File.Move(tempPath, _filePath);
                }
                _Logger.Debug(String.Format("Saved in {0}", _filePath));
            }
            catch (Exception ex)
            {
                _Logger.Debug(ex.Message, ex);
                throw;
            }
            finally
            {
                if (SuppressDataModifiedExceptionLogging)
                {
                    // Re-enabled even when the write fails, so outside changes are still seen.
                    _fileWatcher.EnableRaisingEvents = true;
                }

                UnlockFile();
            }
        }

        /// <summary>
        /// This define SetFileWatcher method
        /// </summary>
        /// <returns>success status</returns>
        public Boolean SetFileWatcher()
        {
            _fileWatcher = new FileSystemWatcher();
            _fileWatcher.Path = Path.GetDirectoryName(_filePath);
            // Names are watched as well as write times: Save renames a new document onto the file.
            _fileWatcher.NotifyFilter = NotifyFilters.LastWrite | NotifyFilters.FileName;
            _fileWatcher.Changed += new FileSystemEventHandler(OnChanged);
            _fileWatcher.Created += new FileSystemEventHandler(OnChanged);
            _fileWatcher.Deleted += new FileSystemEventHandler(OnChanged);
            _fileWatcher.Renamed += new RenamedEventHandler(OnChanged);
            _fileWatcher.EnableRaisingEvents = true;

            return true;
        }

        private void OnChanged(object source, FileSystemEventArgs fsea)
        {
            // Filter out any events that don't apply to the file we are concerned with
            if (Object.Equals(fsea.FullPath, _filePath))
            {
                // Basically screens the file contents to be read until the data is in the expected state
                LockFile();
                try
                {
                    // Create a new timer based on the file change most likely requiring the file to be read again.
                    // Several file changes might all pertain to the same new data in the file however (FileWatchers
                    // are notoriously every underlying operation, and each editor has a different approach to 
                    // updating a file.  Therefore every time a file change event occurs while the timer is running
                    // then reset the timer interval extending the polling window expiration.  Once inactivity has 
                    // passed between polling windows then its likely the file has been completely updated and can 
                    // be read.
                    if (_fileWatchTimer == null)
                    {
                        _Logger.Debug(String.Format("Event store changed starting watch window delay. File: [{0}] [{1}]", fsea.FullPath, fsea.ChangeType));
                        // Debounce: the reload runs 1 s after the last change, and each further
                        // change pushes it back another second.
                        _fileWatchTimer = new Timer(WatchWindowExpired, fsea, WATCH_WINDOW, Timeout.Infinite);
                    }
                    else
                    {
                        _Logger.Debug(String.Format("Event store changed within watch window delay. File: [{0}] [{1}]", fsea.FullPath, fsea.ChangeType));
                        _fileWatchTimer.Change(WATCH_WINDOW, Timeout.Infinite);
                    }
                }
                catch (Exception ex)
                {
                    _Logger.Debug(ex.Message, ex);
                }
                finally
                {
                    UnlockFile();
                }
            }
        }

        private void WatchWindowExpired(Object state)
        {
            // Holds the file mutex through DataModified, whose handler reloads the file; the mutex
            // lets the same thread enter again.
            LockFile();

            // We can nullify the timer now and set it to null so it will be recreated on the very next change event
            System.Threading.Timer oldTimer = _fileWatchTimer;
            _fileWatchTimer = null;

            try
            {
                FileSystemEventArgs fsea = state as FileSystemEventArgs;
                _Logger.Debug(String.Format("Event store watch window delay expired. File: [{0}] [{1}]", fsea.FullPath, fsea.ChangeType));
                
                if (DataModified != null)
                {
                    _Logger.Debug("Invoking DataModified to update the event store");
                    DataModified(this, fsea);
                }
            }
            catch (Exception ex)
            {
                _Logger.Debug(ex.Message, ex);
            }
            finally
            {
                if (oldTimer != null)
                {
                    oldTimer.Dispose();
                }

                UnlockFile();
            }
        }

        private void LockFile()
        {
            try
            {
                // A wait that throws is only logged, so the caller goes on without the lock, and
                // the later release then fails and is logged as well.
                this._fileLock.WaitOne();
            }
            catch (Exception e)
            {
                _Logger.Debug(e.Message, e);
            }
        }

        private void UnlockFile()
        {
            try
            {
                _fileLock.ReleaseMutex();
            }
            catch (Exception e)
            {
                _Logger.Debug(e.Message, e);
            }
        }

        /// <summary>
        /// Dispose obj
        /// </summary>
        public void Dispose()
        {
            // If the file watcher is active then disable the monitoring and nullifying its reference will effectively destory it
            if ( (DataModified != null) && (_fileWatcher != null) && _fileWatcher.Path.Equals(Path.GetDirectoryName(_filePath)) )
            {
                // Suppress any events that would cause the event store to be reloaded
                DataModified = null;

                // Release the system resource of watching the file for updates
                _fileWatcher.Dispose();
                _fileWatcher = null;
            }

            if(_fileLock != null)
            {
                _fileLock.Dispose();
            }

            _Logger.Debug("Event store disposed");
        }
    }
}
