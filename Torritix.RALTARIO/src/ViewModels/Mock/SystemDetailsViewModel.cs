/*
 * Fills DetailListing with seven fixed entries: one operating system, one BIOS and five drivers,
 * in that order. Each SystemDetailsEntryItem carries a component type, a device code that may be
 * empty, display text and a version. Nothing is read from the machine.
 */
using System;
using System.Collections.Generic;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.GUI.Core.Extensions;

namespace Torritix.RALTARIO.ViewModels.Mock
{
    public sealed class SystemDetailsViewModel : SystemDetailsViewModelBase
    {
        public SystemDetailsViewModel()
        {
            // The list is built locally and assigned only once it is complete, so DetailListing
            // never receives a half-filled list.
            List<SystemDetailsEntryItem> entryItemList = new List<SystemDetailsEntryItem>();
            //Mock Data
            SystemDetailsEntryItem operatingSystem = new SystemDetailsEntryItem
            {
                ComponentType = "Operating System",
                Device = string.Empty,
                Display = "Microsoft Windows 10 Enterprise (x64)",
                Version = "10.0"
            };
            entryItemList.Add(operatingSystem);

            SystemDetailsEntryItem biosDevice = new SystemDetailsEntryItem
            {
                ComponentType = "BIOS",
                Device = string.Empty,
                Display = "BIOS",
                Version = "A08"
            };
            entryItemList.Add(biosDevice);

            // Driver rows, unlike the two above, fill Device with a four-character code and use
            // Driver as the component type.
            SystemDetailsEntryItem devDevice = new SystemDetailsEntryItem
            {
                ComponentType = "Driver",
                Device = "8C02",
                Display = "Standard SATA AHCI Controller Driver",
                Version = "10.0.15063.0"
            };
            entryItemList.Add(devDevice);

            // Each row is built in its own variable and added straight away; a new row needs the
            // same two steps before DetailListing is assigned.
            SystemDetailsEntryItem dev2Device = new SystemDetailsEntryItem
            {
                ComponentType = "Driver",
                Device = "8168",
                Display = "Realtek PCIe GBE Family Controller Driver",
                Version = "9.1.406.2015"
            };
            entryItemList.Add(dev2Device);

            SystemDetailsEntryItem dev3Device = new SystemDetailsEntryItem
            {
                ComponentType = "Driver",
                Device = "0402",
                Display = "Intel(R) HD Graphics Driver",
                Version = "10.18.15.4248"
            };
            entryItemList.Add(dev3Device);

            SystemDetailsEntryItem dev4Device = new SystemDetailsEntryItem
            {
                ComponentType = "Driver",
                Device = "8C20",
                Display = "High Definition Audio Controller Driver",
                Version = "10.0.15063.0"
            };
            entryItemList.Add(dev4Device);

            SystemDetailsEntryItem dev5Device = new SystemDetailsEntryItem
            {
                ComponentType = "Driver",
                Device = "8C31",
                Display = "Intel(R) USB 3.0 extensible Host Controller - 1.0 (Microsoft) Driver",
                Version = "10.0.15063.0"
            };
            entryItemList.Add(dev5Device);
            // The order of the adds is the order in which the entries are exposed.
            DetailListing = entryItemList;
        }
    }
}
