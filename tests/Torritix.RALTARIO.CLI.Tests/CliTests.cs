/*
 * Runs the command line program against the fixture's service and checks its exit codes, the
 * settings it writes, the password blobs it makes and its refusal of another maker's machine. The
 * constructor sets up the Settings configuration to read through the remote settings registry
 * storage, so the test sees what the program wrote through the service.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.FrameworkCore;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.UserSettings.Configuration.Constants;
using Torritix.Tests.Shared;
using Xunit;

namespace Torritix.RALTARIO.CLI.Tests
{
    /// <summary>
    /// Runs the command line program, as a user does, against a started service.
    /// </summary>
    public class CliTests : IClassFixture<ServiceFixture>
    {
        private const string CLI = "Torritix.RALTARIO.CLI/Torritix.RALTARIO.CLI.exe";
        private readonly ServiceFixture _Service;

        public CliTests(ServiceFixture service)
        {
            _Service = service;
            ConfigManager.Configure(typeof(Settings), new FirstReadLastWriteSelector(SettingsStorage.RemoteSettingsRegistryStorage), true);
        }

        /// <summary>
        /// The expected codes are 100 with no arguments, 102 for an unknown command, 110 for two
        /// commands, and 106 for an unknown option or a /configure with none. The code is 107 for a
        /// bad value or a weak encryption key, and 109 for options that conflict.
        /// </summary>
        [Theory]
        [InlineData("", 100)]
        [InlineData("/bogus", 102)]
        [InlineData("/scan /configure -silent", 110)]
        [InlineData("/configure -nope=1", 106)]
        [InlineData("/configure", 106)]
        [InlineData("/configure -scheduledReboot=7", 107)]
        [InlineData("/configure -scheduleMonthly=0,10:00", 107)]
        [InlineData("/configure -scheduleAuto -scheduleManual", 109)]
        [InlineData("/configure -lockSettings=enable -userConsent=enable", 109)]
        [InlineData("/generateEncryptedPassword -encryptionKey=weak -password=x", 107)]
        public void TheParserRefusesWhatItShould(string arguments, int exitCode)
        {
            var result = _Service.Run(CLI, arguments);
            // The output is passed as the assertion's message, so a wrong code shows what the
            // program printed.
            Assert.True(exitCode == result.exitCode, result.output);
        }

        [Fact]
        public void ConfigureWritesTheSettingsThroughTheService()
        {
            Assert.Equal(0, _Service.Run(CLI, $"/configure -userConsent=enable -downloadLocation={_Service.Directory} -scheduleWeekly=Mon,23:45 -scheduleAction=DownloadAndNotify").exitCode);
            Assert.Equal(0, _Service.Run(CLI, "/configure -customProxy=enable -proxyHost=127.0.0.1 -proxyPort=3128 -updateType=bios,driver").exitCode);
            // DownloadAndNotify is expected to read back as AutomationModes.Download, and enabling
            // the custom proxy turns UseDefaultProxy off. An update type list of bios and driver
            // leaves applications unselected.
            Assert.True(Settings.General.UserConsent);
            Assert.Equal(_Service.Directory, (string)Settings.General.DownloadPath);
            Assert.Equal(ScheduleModeOption.Weekly, (ScheduleModeOption)Settings.Schedule.ScheduleMode);
            Assert.Equal(AutomationModes.Download, (AutomationModes)Settings.Schedule.AutomationMode);
            Assert.Equal(3128, (int?)Settings.General.CustomProxySettings.Port);
            Assert.False(Settings.General.CustomProxySettings.UseDefaultProxy);
            Assert.False(Settings.UpdateFilter.UpdateType.IsApplicationSelected);

            File.WriteAllText(Path.Combine(_Service.Directory, "TorritixCommandUpdateSettings.xml"), new string('x', 100000)); // a longer file is replaced
            // Export overwrites the longer junk file, and loading the result as XML shows it is
            // well formed.
            Assert.Equal(0, _Service.Run(CLI, $"/configure -exportSettings={_Service.Directory}").exitCode);
            XDocument.Load(Path.Combine(_Service.Directory, "TorritixCommandUpdateSettings.xml"));
            // Restoring defaults turns consent off, and the import then brings back both consent
            // and the proxy port from the exported file.
            Assert.Equal(0, _Service.Run(CLI, "/configure -restoreDefaults").exitCode);
            Assert.False(Settings.General.UserConsent);
            Assert.Equal(0, _Service.Run(CLI, $"/configure -importSettings={Path.Combine(_Service.Directory, "TorritixCommandUpdateSettings.xml")}").exitCode);
            Assert.True(Settings.General.UserConsent);
            Assert.Equal(3128, (int?)Settings.General.CustomProxySettings.Port);
        }

        [Fact]
        public void GeneratedPasswordOpensWithItsKey()
        {
            var (exitCode, output) = _Service.Run(CLI, "/generateEncryptedPassword -encryptionKey=Secret1 -password=biosPass");
            Assert.Equal(0, exitCode);
            // The blob is taken as the first trimmed output line longer than 40 characters.
            string blob = output.Split('\n').Select(line => line.Trim()).First(line => line.Length > 40);
            Assert.Equal("biosPass", BlobHelper.ConvertBlob(blob, "Secret1"));
        }

        [Fact]
        public void AnotherMakersMachineIsRefused()
        {
            _Service.Change(machine => machine.Element("Win32_ComputerSystem").SetAttributeValue("Manufacturer", "Acme Computers"));
            // The manufacturer is put back in finally, so the shared fixture's machine is restored
            // even when the refusal check fails.
            try
            {
                Assert.Equal(3, _Service.Run(CLI, "/version").exitCode);
            }
            finally
            {
                _Service.Change(machine => machine.Element("Win32_ComputerSystem").SetAttributeValue("Manufacturer", "Torritix Inc."));
            }
            Assert.Equal(0, _Service.Run(CLI, "/version").exitCode);
        }
    }
}
