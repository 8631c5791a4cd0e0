using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

public class InvColPCTests
{
    [Fact]
    public void InventoryListsTheMachineFilesDevicesAndVersions()
    {
        var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        var machineFile = Path.Combine(folder, "Machine.xml");
        File.WriteAllText(machineFile, @"<Machine>
  <Win32_ComputerSystem Manufacturer='Torritix Inc.' Model='M' SystemSKUNumber='0ABC' />
  <Win32_BIOS SMBIOSBIOSVersion='2.7.1' />
  <Win32_OperatingSystem Manufacturer='Microsoft Corporation' Version='10.0.19045' BuildNumber='19045' OSArchitecture='64-bit' />
  <Devices>
    <Device componentID='159' display='System BIOS' componentType='BIOS' />
    <Device componentID='104151' display='Video' componentType='DRVR' vendorID='8086' deviceID='A7A0' subVendorID='1F5E' subDeviceID='0C2A' version='31.0.1' />
  </Devices>
</Machine>");
        var inventoryFile = Path.Combine(folder, "Inventory.xml");
        // Main reads the machine from this variable, so it has to be set before the call. The
        // -outc= argument names the inventory file it writes.
        Environment.SetEnvironmentVariable("TORRITIX_DEVICE_FILE", machineFile);

        Assert.Equal(0, Torritix.Stubs.InvColPC.Program.Main(new[] { "-outc=" + inventoryFile }));

        var root = XDocument.Load(inventoryFile).Root;
        Assert.Equal("0ABC", (string)root.Element("System").Attribute("systemID"));
        var os = root.Element("OperatingSystem");
        // The test expects "Microsoft" from Manufacturer 'Microsoft Corporation', "x64" from
        // OSArchitecture '64-bit', and 10 and 0 as the two parts of Version '10.0.19045' ahead of
        // BuildNumber 19045.
        Assert.Equal("Microsoft x64 10 0 19045", string.Join(" ", new[] { "osVendor", "osArch", "majorVersion", "minorVersion", "buildNumber" }.Select(name => (string)os.Attribute(name))));
        var devices = root.Elements("Device").Select(device => $"{device.Attribute("componentID").Value} {(string)device.Attribute("vendorID")} {device.Element("Application").Attribute("componentType").Value} {device.Element("Application").Attribute("version").Value}");
        // The BIOS device has no vendorID, so its row has an empty field and a double space. Its
        // version 2.7.1 comes from Win32_BIOS SMBIOSBIOSVersion, since that Device element has no
        // version attribute.
        Assert.Equal(new[] { "159  BIOS 2.7.1", "104151 8086 DRVR 31.0.1" }, devices);
        Directory.Delete(folder, true);
    }
}
