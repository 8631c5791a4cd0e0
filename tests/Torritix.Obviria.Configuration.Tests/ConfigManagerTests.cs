/*
 * Exercises ConfigManager against three stores: an XML file, the Mono registry and an in-memory
 * store. Each test configures a settings type with a FirstReadLastWriteSelector over one storage,
 * sets values of several kinds, and checks them read back. These kinds include a negative number,
 * an enum, arrays and a negative TimeSpan. The later tests also check ResetAll bringing back
 * defaults and an XML export and import round trip that leaves out some settings.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Configuration.Transform;
using Xunit;

namespace Torritix.Obviria.Configuration.Tests
{
    // One class, so the tests run one after another: ConfigManager.Configure is not thread-safe.
    public class ConfigManagerTests
    {
        /// <summary>
        /// The static field initializer runs before the static constructor body, so the folder
        /// exists when MONO_REGISTRY_PATH is pointed at it. Its GUID gives each run its own folder
        /// and registry.
        /// </summary>
        private static readonly string _TempDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "Torritix.Configuration.Tests", Guid.NewGuid().ToString("N"))).FullName;

        static ConfigManagerTests()
        {
            // Mono keeps HKLM in files; point it at a private folder before the registry is first used.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", _TempDir);
        }

        [Fact]
        public void XmlFileStorage_RoundTripsAndReloadsFromFile()
        {
            string path = Path.Combine(_TempDir, "cfg.xml");
            ConfigManager.Configure(typeof(XmlCfg), new FirstReadLastWriteSelector(new XmlFileStorage(path)));
            XmlCfg.Count = 7;
            XmlCfg.Net.Mode = Mode.Manual;
            XmlCfg.Net.Hosts = new[] { "a", "b" };
            // A negative TimeSpan checks that the sign survives saving and loading.
            XmlCfg.Net.Timeout = TimeSpan.FromMinutes(-2);
            Assert.Equal(7, (int)XmlCfg.Count);
            Assert.Equal(new[] { "a", "b" }, (string[])XmlCfg.Net.Hosts);

            // The file is saved in the background; the last value set shows the save is complete.
            Assert.True(SpinWait.SpinUntil(() => { try { return File.ReadAllText(path).Contains("-0.00:02:00"); } catch (IOException) { return false; } }, 5000));
            // Configuring a second type on the same path means the values asserted below are
            // loaded from the saved file, not taken from XmlCfg.
            ConfigManager.Configure(typeof(XmlCfgReloaded), new FirstReadLastWriteSelector(new XmlFileStorage(path)));
            Assert.Equal(7, (int)XmlCfgReloaded.Count);
            Assert.Equal(Mode.Manual, (Mode)XmlCfgReloaded.Net.Mode);
            Assert.Equal(new[] { "a", "b" }, (string[])XmlCfgReloaded.Net.Hosts);
            Assert.Equal(TimeSpan.FromMinutes(-2), (TimeSpan)XmlCfgReloaded.Net.Timeout);
        }

        [Fact]
        public void RegistryStorage_RoundTripsAndResetAllRestoresDefaults()
        {
            // A fresh GUID subkey keeps values left by earlier runs from showing up in this one.
            string root = @"HKEY_LOCAL_MACHINE\SOFTWARE\TorritixTests\" + Guid.NewGuid().ToString("N");
            ConfigManager.Configure(typeof(RegCfg), new FirstReadLastWriteSelector(new RegistryStorage(root + @"\")));
            // Before anything is set, Count reads 5, the same default that ResetAll has to bring
            // back below.
            Assert.Equal(5, (int)RegCfg.Count);
            RegCfg.Count = -3;
            RegCfg.Ratio = 0.25;
            RegCfg.Net.Mode = Mode.Auto;
            RegCfg.Net.Enabled = true;
            RegCfg.Net.Ports = new[] { 8080, 3128 };
            Assert.Equal(-3, (int)RegCfg.Count);
            Assert.Equal(0.25, (double)RegCfg.Ratio);
            Assert.Equal(Mode.Auto, (Mode)RegCfg.Net.Mode);
            Assert.True(RegCfg.Net.Enabled);
            Assert.Equal(new[] { 8080, 3128 }, (int[])RegCfg.Net.Ports);
            // The nested Net settings land in a Net subkey, and the enum is stored as its name,
            // "Auto".
            Assert.Equal("Auto", Microsoft.Win32.Registry.GetValue(root + @"\Net", "Mode", null));

            ConfigManager.ResetAll(typeof(RegCfg));
            Assert.Equal(5, (int)RegCfg.Count);
            Assert.Equal(Mode.Off, (Mode)RegCfg.Net.Mode);
            Assert.Equal(new[] { 80 }, (int[])RegCfg.Net.Ports);
            // Registry.GetValue gives the null default when the value is absent. So ResetAll is
            // expected to remove the stored value rather than write the default into it.
            Assert.Null(Microsoft.Win32.Registry.GetValue(root + @"\Net", "Mode", null));
        }

        [Fact]
        public void XmlExportThenImport_BringsValuesBackExceptExportIgnore()
        {
            // The in-memory store keeps this test off the disk and the registry.
            ConfigManager.Configure(typeof(MemCfg), new FirstReadLastWriteSelector(new InMemoryStorage()));
            MemCfg.Count = 9;
            MemCfg.Secret = "s3cret";
            MemCfg.Net.Mode = Mode.Manual;
            MemCfg.Net.Hosts = new[] { "h1", "h2" };
            MemCfg.Net.Timeout = TimeSpan.FromSeconds(-90);

            var stream = new MemoryStream();
            ConfigManager.Export(typeof(MemCfg), new XmlExporter(stream));
            // The bytes are kept so the same XML can be imported after the reset.
            byte[] exported = stream.ToArray();
            string xml = Encoding.UTF8.GetString(exported);
            // Secret and Limit are expected to be absent from the export, as the test name's
            // ExportIgnore implies.
            Assert.DoesNotContain("Secret", xml);
            Assert.DoesNotContain("Limit", xml);

            // The reset puts Count back to 5 first, so the 9 seen after the import can only come
            // from the exported XML.
            ConfigManager.ResetAll(typeof(MemCfg));
            Assert.Equal(5, (int)MemCfg.Count);
            ConfigManager.Import(typeof(MemCfg), new XmlImporter(new MemoryStream(exported)));
            Assert.Equal(9, (int)MemCfg.Count);
            // Limit and Secret were not exported, so after the import they keep the values the
            // reset gave them: 10 and "none", not "s3cret".
            Assert.Equal(10, (int)MemCfg.Limit);
            Assert.Equal("none", (string)MemCfg.Secret);
            Assert.Equal(Mode.Manual, (Mode)MemCfg.Net.Mode);
            Assert.Equal(new[] { "h1", "h2" }, (string[])MemCfg.Net.Hosts);
            Assert.Equal(TimeSpan.FromSeconds(-90), (TimeSpan)MemCfg.Net.Timeout);
        }
    }
}
