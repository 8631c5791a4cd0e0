using Torritix.GUI.Core.Constants;
using System;
using System.Collections.Generic;

namespace Torritix.GUI.Core.Extensions
{
    /// <summary>
    /// This class is used to group togther some core logging data
    /// in a single object.
    /// </summary>
    public class LogEntry
    {
        #region Attributes
        private string _message;
        private string _source;
        private LogLevel _level;
        /// <summary>
        /// Captured when the entry is built, not when it is written.
        /// </summary>
        private DateTime _timeStamp = DateTime.Now;
        private Dictionary<string, string> _data = new Dictionary<string, string>();
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets or sets the messages.
        /// </summary>
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                // Double quotes become single quotes, so a stored message never contains a double
                // quote; a null value throws here.
                _message = value.Replace("\"", "'");
            }
        }

        /// <summary>
        /// Gets or sets the source execution class calling into the logging system.
        /// </summary>
        public string Source
        {
            get
            {
                return _source;
            }
            set
            {
                _source = value;
            }
        }

        /// <summary>
        /// Gets or sets the log level
        /// </summary>
        public LogLevel Level
        {
            get
            {
                return _level;
            }
            set
            {
                _level = value;
            }
        }

        /// <summary>
        /// Gets or sets the timestamp for when this log entry was built.
        /// </summary>
        public DateTime Timestamp
        {
            get
            {
                return _timeStamp;
            }
            set
            {
                _timeStamp = value;
            }
        }

        /// <summary>
        /// Gets or sets any additional hard-coded data we want logged.
        /// </summary>
        public Dictionary<string, string> Data
        {
            get
            {
                return _data;
            }
            set
            {
                // Setting null is allowed and leaves Data null for later readers.
                _data = value;
            }
        }
        #endregion
    }
}
