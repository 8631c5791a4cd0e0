// Stands in for the Windows Runtime's Windows.System.Power.PowerManager (Windows.winmd), which the
// GUI (Torritix.RALTARIO, UpdateViewModelBase) asks whether the power adapter is connected: here
// Windows Forms' power status and the system's power mode events.
using System;
using Microsoft.Win32;

namespace Windows.System.Power
{
    public enum PowerSupplyStatus
    {
        NotPresent,
        Inadequate,
        Adequate
    }

    /// <summary>
    /// Stands in for Windows.System.Power.PowerManager: the machine's power line status.
    /// </summary>
    public static class PowerManager
    {
        public static PowerSupplyStatus PowerSupplyStatus
        {
            get
            {
                return global::System.Windows.Forms.SystemInformation.PowerStatus.PowerLineStatus == global::System.Windows.Forms.PowerLineStatus.Online
                    ? PowerSupplyStatus.Adequate
                    : PowerSupplyStatus.NotPresent;
            }
        }

        public static event EventHandler<object> PowerSupplyStatusChanged
        {
            add { SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(value); }
            remove { SystemEvents.PowerModeChanged -= new PowerModeChangedEventHandler(value); }
        }
    }
}
