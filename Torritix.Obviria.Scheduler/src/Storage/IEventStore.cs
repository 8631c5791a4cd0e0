using System;
using System.Collections.Generic;

namespace Torritix.Obviria.Scheduler.Storage
{
    /// <summary>
    /// This defines the IEventStore interface
    /// </summary>
    internal interface IEventStore : IDisposable
    {
        /// <summary>
        /// For the targeted storage, this define how to load its content and create one if it doesn't exist
        /// </summary>
        /// <returns>List of current registered event or empty list</returns>
        List<IScheduledEvent> LoadOrCreate();

        /// <summary>
        /// Save list to store
        /// </summary>
        /// <param name="list">List to be saved</param>
        void Save(List<IScheduledEvent> list);

        /// <summary>
        /// This handles the data modified event
        /// Raised when stored data changes, so events can be reloaded.
        /// </summary>
        event System.EventHandler DataModified;

        /// <summary>
        /// This define SetFileWatcher method
        /// </summary>
        /// <returns>success status: whether watching the backing data for changes was set up</returns>
        Boolean SetFileWatcher();
    }
}
