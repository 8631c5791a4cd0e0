using System;
using System.Collections.Generic;

namespace Torritix.Obviria.Scheduler.Storage
{
    internal interface IEventStore : IDisposable
    {
        void Save(List<IScheduledEvent> listToSave);
        List<IScheduledEvent> LoadOrCreate();
        /// <summary>
        /// Returns whether watching the backing data for changes was set up.
        /// </summary>
        bool SetFileWatcher();

        /// <summary>
        /// Raised when stored data changes, so events can be reloaded.
        /// </summary>
        event EventHandler DataModified;
    }
}
