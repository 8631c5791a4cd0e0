using System;
using System.Windows.Threading;
using Torritix.Obviria.Logger;
using Torritix.App.Core.Utilities;

namespace Torritix.GUI.Core.Events
{
    public class BitLockerStatusWatcher : IDisposable
    {
        #region Private Attributes
        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(BitLockerStatusWatcher));

        private OnBitLockerStatusChangedEventHandler _onBitLockerStatusChangedHandler;
        private DispatcherTimer _bitLockerWatcherTimer;
        private bool _isBitLockerOperationInProgress;
        private bool _isBitLockerEnabled;

        /// <summary>
        /// Interval for the BitLocker-watcher timer.
        /// </summary>
        private readonly TimeSpan BitLockerTimerInterval = TimeSpan.FromSeconds(1);
        #endregion Private Attributes

        #region Constructors

        /// <summary>
        /// A class that watches for changes in BitLocker status and calls a
        /// callback when a change is observed.
        /// </summary>
        /// <param name="onBitLockerStatusChanged">Callback signature for when a change is
        /// observed </param>
        public BitLockerStatusWatcher(OnBitLockerStatusChangedEventHandler onBitLockerStatusChanged)
        {
            // Subscribed once; the handler runs on the dispatcher thread because the timer is a
            // DispatcherTimer.
            _onBitLockerStatusChangedHandler += onBitLockerStatusChanged;

            // Setup a watcher timer
            try
            {
                _bitLockerWatcherTimer = new DispatcherTimer();
                _bitLockerWatcherTimer.Tick += OnTimerTick;
                _bitLockerWatcherTimer.Interval = BitLockerTimerInterval;
            }
            catch (Exception e)
            {
                _Logger.Debug("Exception while trying to set up a BitLocker watcher timer", e);
                _bitLockerWatcherTimer = null;
                // The failure is logged and then rethrown, so a watcher is never returned without
                // a timer.
                throw;
            }
        }
        #endregion Constructors

        #region IDisposable Implementation

        /// <summary>
        /// Dispose of resources, connections and whatnot.
        /// </summary>
        public void Dispose()
        {
            if (_bitLockerWatcherTimer == null)
            {
                return;
            }

            _bitLockerWatcherTimer.Stop();
            // After Dispose, StartWatcher returns without effect.
            _bitLockerWatcherTimer = null;
        }
        #endregion IDisposable Implementation

        /// <summary>
        /// Start the watcher, pass in the initial values for the two watched resources.
        /// </summary>
        /// <param name="isBitLockerOperationInProgressInitialValue">
        /// The initial value of the BitLocker operation in progress property
        /// </param>
        /// <param name="isBitLockerEnabledInitialValue">
        /// The initial value of the BitLocker enabled property.
        /// </param>
        public void StartWatcher(bool isBitLockerOperationInProgressInitialValue, bool isBitLockerEnabledInitialValue)
        {
            if (_bitLockerWatcherTimer == null)
            {
                return;
            }

            // The baseline is set before the timer starts, so the first tick reports only changes
            // from these values.
            _isBitLockerOperationInProgress = isBitLockerOperationInProgressInitialValue;
            _isBitLockerEnabled = isBitLockerEnabledInitialValue;

            _bitLockerWatcherTimer.Start();
        }

        /// <summary>
        /// Stop the watcher.
        /// </summary>
        public void StopWatcher()
        { 
            _bitLockerWatcherTimer?.Stop();
        }

        #region Private methods

        /// <summary>
        /// This function is called when our timer ticks.
        /// </summary>
        /// <param name="sender">Unused.</param>
        /// <param name="e">Unused.</param>
        private void OnTimerTick(object sender, EventArgs e)
        {
            try
            {
                // Stopped while checking so a slow BitLocker query cannot overlap the next tick;
                // the interval counts from when the check finishes.
                _bitLockerWatcherTimer.Stop();

                bool isBitLockerOperationInProgressChanged;
                bool isBitLockerOperationInProgress;
                bool isBitLockerEnabledChanged;
                bool isBitLockerEnabled;

                if (IsBitLockerStatusChanged(
                    out isBitLockerOperationInProgressChanged,
                    out isBitLockerOperationInProgress,
                    out isBitLockerEnabledChanged,
                    out isBitLockerEnabled))
                {
                    _Logger.Info("BitLocker status has changed");
                    if (isBitLockerOperationInProgressChanged)
                    {
                        _Logger.Info(isBitLockerOperationInProgress ? "BitLocker operation is now in progress" : "BitLocker operation has completed");
                    }

                    if (isBitLockerEnabledChanged)
                    {
                        _Logger.Info(isBitLockerEnabled ? "BitLocker is now on" : "BitLocker is now off");
                    }

                    _onBitLockerStatusChangedHandler?.Invoke();
                }
            }
            catch (Exception ex)
            {
                _Logger.Error("Exception occurred while trying to check if the BitLocker status has changed.", ex);
            }
            finally
            {
                // Also reached when the check or the callback throws, so the watcher keeps running.
                _bitLockerWatcherTimer?.Start();
            }
        }

        /// <summary>
        /// Check for BitLocker status.
        /// </summary>
        /// <param name="isBitLockerOperationInProgressChanged">True if the BitLocker operation status has changed.</param>
        /// <param name="isBitLockerOperationInProgress">Current BitLocker operation status.</param>
        /// <param name="isBitLockerEnabledChanged">True if the BitLocker enable status has changed.</param>
        /// <param name="isBitLockerEnabled">Current BitLocker enable status.</param>
        /// <returns>
        /// True if there's been a start or stop of a BitLocker encryption/decryption operation
        /// </returns>
        private bool IsBitLockerStatusChanged(out bool isBitLockerOperationInProgressChanged,
            out bool isBitLockerOperationInProgress, out bool isBitLockerEnabledChanged, out bool isBitLockerEnabled)
        {
            // Stored state is updated here, so each change is reported only once.
            isBitLockerOperationInProgressChanged = false;
            isBitLockerEnabledChanged = false;

            isBitLockerOperationInProgress = BitLocker.IsBitLockerOperationInProgress();
            isBitLockerEnabled = BitLocker.IsBitLockerEnabled();

            if (isBitLockerOperationInProgress != _isBitLockerOperationInProgress)
            {
                isBitLockerOperationInProgressChanged = true;
                _isBitLockerOperationInProgress = isBitLockerOperationInProgress;
            }

            if (isBitLockerEnabled != _isBitLockerEnabled)
            {
                isBitLockerEnabledChanged = true;
                _isBitLockerEnabled = isBitLockerEnabled;
            }

            return (isBitLockerOperationInProgressChanged || isBitLockerEnabledChanged);
        }
        #endregion Private methods
    }
}
