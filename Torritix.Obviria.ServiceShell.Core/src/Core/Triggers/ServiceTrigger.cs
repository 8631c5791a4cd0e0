/*
 * Sets one Service Control Manager start trigger on a named service through advapi32. Update
 * connects to the manager, opens the service with change-config access, builds one SERVICE_TRIGGER
 * in unmanaged memory whose subtype points at pinned GUID bytes, and passes it to
 * ChangeServiceConfig2. Handles and buffers are released in finally blocks, in the reverse order
 * of getting them. Open takes no arguments and the instance holds no state, so one instance can
 * update any number of services.
 */
using System;
using System.Runtime.InteropServices;

namespace Torritix.Obviria.ServiceShell.Core.Triggers
{
    /// <summary>
    /// The service's start trigger in the Service Control Manager: the service starts when the
    /// machine gets its first IP address. Update reports false where it cannot be set (no
    /// Service Control Manager, as under Mono).
    /// </summary>
    public sealed class ServiceTrigger
    {
        /// <summary>
        /// These are the access rights and config codes passed to the advapi32 calls below; the
        /// trigger's subtype is the GUID held in NETWORK_MANAGER_FIRST_IP_ADDRESS_ARRIVAL.
        /// </summary>
        private const uint SC_MANAGER_CONNECT = 0x0001;
        private const uint SERVICE_CHANGE_CONFIG = 0x0002;
        private const uint SERVICE_CONFIG_TRIGGER_INFO = 8;
        private const uint SERVICE_TRIGGER_TYPE_IP_ADDRESS_AVAILABILITY = 2;
        private const uint SERVICE_TRIGGER_ACTION_SERVICE_START = 1;
        private static readonly Guid NETWORK_MANAGER_FIRST_IP_ADDRESS_ARRIVAL = new Guid("4f27f2de-14e2-430b-a549-7cd48cbc8245");

        public static ServiceTrigger Open()
        {
            return new ServiceTrigger();
        }

        public bool Update(string serviceName)
        {
            try
            {
                IntPtr manager = OpenSCManager(null, null, SC_MANAGER_CONNECT);
                // A failed connection, such as one refused for lack of rights, gives false rather
                // than an exception.
                if (manager == IntPtr.Zero) return false;
                try
                {
                    IntPtr service = OpenService(manager, serviceName, SERVICE_CHANGE_CONFIG);
                    if (service == IntPtr.Zero) return false;
                    // The GUID bytes are pinned so that the address put in pTriggerSubtype stays
                    // valid while the native call reads it.
                    GCHandle subtype = GCHandle.Alloc(NETWORK_MANAGER_FIRST_IP_ADDRESS_ARRIVAL.ToByteArray(), GCHandleType.Pinned);
                    IntPtr trigger = Marshal.AllocHGlobal(Marshal.SizeOf<SERVICE_TRIGGER>());
                    try
                    {
                        // fDeleteOld is false because the block was just allocated and holds
                        // nothing to free; cDataItems and pDataItems stay zero, so the trigger
                        // carries no data items.
                        Marshal.StructureToPtr(new SERVICE_TRIGGER
                        {
                            dwTriggerType = SERVICE_TRIGGER_TYPE_IP_ADDRESS_AVAILABILITY,
                            dwAction = SERVICE_TRIGGER_ACTION_SERVICE_START,
                            pTriggerSubtype = subtype.AddrOfPinnedObject()
                        }, trigger, false);
                        // The info lists exactly one trigger, and Update returns the native call's
                        // success flag as it is.
                        var info = new SERVICE_TRIGGER_INFO { cTriggers = 1, pTriggers = trigger };
                        return ChangeServiceConfig2(service, SERVICE_CONFIG_TRIGGER_INFO, ref info);
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(trigger);
                        subtype.Free();
                        CloseServiceHandle(service);
                    }
                }
                finally
                {
                    CloseServiceHandle(manager);
                }
            }
            catch (Exception exception) when (exception is DllNotFoundException || exception is EntryPointNotFoundException)
            {
                // Only a missing library or entry point is caught; any other exception reaches the
                // caller.
                return false;
            }
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SERVICE_TRIGGER
        {
            public uint dwTriggerType;
            public uint dwAction;
            public IntPtr pTriggerSubtype;
            public uint cDataItems;
            public IntPtr pDataItems;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SERVICE_TRIGGER_INFO
        {
            public uint cTriggers;
            public IntPtr pTriggers;
            public IntPtr pReserved;
        }

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenSCManager(string machineName, string databaseName, uint desiredAccess);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr OpenService(IntPtr manager, string serviceName, uint desiredAccess);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool ChangeServiceConfig2(IntPtr service, uint infoLevel, ref SERVICE_TRIGGER_INFO info);

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool CloseServiceHandle(IntPtr handle);
    }
}
