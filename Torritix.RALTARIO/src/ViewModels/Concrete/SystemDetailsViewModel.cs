/*
 * Builds the system details list from the update client's inventory: one entry for the operating
 * system, then one for each PCI, ACPI PNP or component device, each with a localized component
 * type, version and display text. IsLoading is raised while the inventory request is outstanding
 * and cleared on success or on a caught error. The list is built separately and assigned to
 * DetailListing only at the end, so the view receives one whole replacement, which may be partial
 * or empty when an error stops the build.
 */
using Torritix.App.Core;
using Torritix.App.Core.Configuration;
using Torritix.App.Core.ServiceAccessor;
using Torritix.Obviria.ServiceShell.Core;
using Torritix.Obviria.UpdateClient;
using Torritix.Obviria.Update;
using Torritix.Obviria.WindowsManagement;
using Torritix.Obviria.WindowsManagement.ServiceModel;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.GUI.Core.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public sealed class SystemDetailsViewModel : SystemDetailsViewModelBase
    {
        /// <summary>
        /// Being async void, this cannot be awaited by callers, so errors inside the try are caught
        /// and logged here.
        /// </summary>
        public override async void GetInventoryData()
        {
            List<SystemDetailsEntryItem> listSystemDetails = new List<SystemDetailsEntryItem>();
            // Clears the current listing at once, so the view shows nothing until the new list is
            // assigned at the end.
            DetailListing?.Clear();

            try
            {
                InventoryData inventoryData = null;

                var handler = new InstanceHandler(App.ApplicationInfo);

                IsLoading = true;

                await handler.ExecuteClientTask(delegate (UpdateClient T)
                {
                    // Blocks on .Result inside the delegate so that inventoryData is set before
                    // the delegate returns. A result of another type becomes null through the as
                    // cast and leaves the list empty.
                    inventoryData = T.GetInventoryDataAsync(CancellationToken.None, new Progress<OperationProgress>()).Result as InventoryData;
                }, 3);

                IsLoading = false;

                if (inventoryData != null)
                {
                    string osInfo = string.Empty;

                    //Operating system info
                    InventoryOperatingSystem inventoryOS = inventoryData.Inventory.OperatingSystem;
                    if (inventoryOS != null)
                    {
                        SystemDetailsEntryItem osItem = new SystemDetailsEntryItem();

                        var handlerOperatingSystem = new ServiceHandler<IWin32_OperatingSystem>(ServiceFactoryPool.Get("WindowsManagement.Principal"));

                        // The caption comes from a separate operating system query, while version,
                        // service pack and architecture come from the inventory.
                        handlerOperatingSystem.ExecuteCommand(delegate (IWin32_OperatingSystem T)
                        {
                            var win32OperatingSystemModel = T.Get();
                            osInfo = win32OperatingSystemModel.Caption;
                        }, 3);

                        osItem.ComponentType = (string)App.Current.FindResource("localSysDetailsOS");

                        // Version "10.0" with SpVersion "1" gives "10.0(SP 1)"; a blank service
                        // pack gives just "10.0".
                        if (string.IsNullOrWhiteSpace(inventoryOS.SpVersion))
                        {
                            osItem.Version = string.Format("{0}", inventoryOS.Version);
                        }
                        else
                        {
                            osItem.Version = string.Format("{0}(SP {1})", inventoryOS.Version, inventoryOS.SpVersion);
                        }
                        // Falls back to a localized resource text when the query returned a blank
                        // caption, so Display always reads "<caption> (<architecture>)".
                        if (string.IsNullOrWhiteSpace(osInfo))
                        {
                            osInfo = (string)App.Current.FindResource("localMicrosoftWindows");
                        }

                        osItem.Display = string.Format("{0} ({1})", osInfo, inventoryOS.Architecture);

                        listSystemDetails.Add(osItem);
                    }

                    //Device inventory info
                    foreach(InventoryDevice device in inventoryData.Inventory.DeviceList)
                    {
                        // Only the three device kinds below produce an entry; any other
                        // InventoryDevice subtype is skipped.
                        SystemDetailsEntryItem listItem = new SystemDetailsEntryItem();

                        //Pci Device
                        if (device is InventoryPciDevice)
                        {
                            InventoryPciDevice pciDevice = device as InventoryPciDevice;

                            // PCI entries are the only ones that carry a device id.
                            listItem.Device = pciDevice.DeviceId;
                            // Only the first Application entry is used. An empty Application list
                            // makes First() throw, and the outer catch then ends the loop with the
                            // items added so far.
                            string componentType = pciDevice.Application.First().ComponentType.ToString();
                            // The enum name becomes a resource key, "localSysDetails" followed by
                            // the name. When no such string resource exists, the raw enum name is
                            // shown instead.
                            string componentTypeString = App.Current.TryFindResource("localSysDetails" + componentType) as string;
                            if (componentTypeString != null)
                            {
                                componentType = componentTypeString;
                            }
                            listItem.ComponentType = componentType;
                            listItem.Version = pciDevice.Application.First().Version;
                            listItem.Display = pciDevice.Description;

                            listSystemDetails.Add(listItem);
                        }

                        //ACPI PNP Device
                        else if (device is InventoryAcpiPnpDevice)
                        {
                            InventoryAcpiPnpDevice acpiDevice = device as InventoryAcpiPnpDevice;

                            string componentType = acpiDevice.Application.First().ComponentType.ToString();
                            string componentTypeString = App.Current.TryFindResource("localSysDetails" + componentType) as string;
                            if (componentTypeString != null)
                            {
                                componentType = componentTypeString;
                            }
                            listItem.ComponentType = componentType;
                            listItem.Version = acpiDevice.Application.First().Version;
                            listItem.Display = acpiDevice.Description;

                            listSystemDetails.Add(listItem);
                        }

                        //Component Device
                        else if (device is InventoryComponentDevice)
                        {
                            InventoryComponentDevice componentDevice = device as InventoryComponentDevice;

                            string componentType = componentDevice.Application.First().ComponentType.ToString();
                            string componentTypeString = App.Current.TryFindResource("localSysDetails" + componentType) as string;
                            if (componentTypeString != null)
                            {
                                componentType = componentTypeString;
                            }
                            listItem.ComponentType = componentType;
                            // Component devices report PackageVersion, unlike the Version used for
                            // PCI and ACPI entries.
                            listItem.Version = componentDevice.Application.First().PackageVersion;
                            listItem.Display = componentDevice.Description;

                            listSystemDetails.Add(listItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Clears the loading flag here as well, because an exception can skip the reset
                // that follows the await.
                IsLoading = false;
                _logger.Error("Error Occurred.", ex);
            }

            // Runs both when the build finished and when it stopped on a caught error, so the
            // listing gets the complete, partial or empty list.
            DetailListing = listSystemDetails;
        }
    }
}
