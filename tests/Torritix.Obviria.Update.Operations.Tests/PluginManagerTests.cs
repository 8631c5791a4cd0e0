/*
 * Loads the global plugin group from the service's build folder and checks the one plugin found,
 * its manifest item and its unloading. It then checks where a plugin's requested file may go.
 */
using System;
using System.IO;
using System.Threading;
using Torritix.Obviria.ServiceShell.Configuration;
using Torritix.Obviria.Update.Custom;
using Torritix.Obviria.Update.Plugin;
using Torritix.Obviria.UserSettings.Configuration;
using Xunit;

namespace Torritix.Obviria.Update.Operations.Tests
{
    /// <summary>
    /// The global plugins of the service's folder: the stub plugin (stubs/plugin) in its own domain.
    /// </summary>
    public class PluginManagerTests : SimulatedMachineTest
    {
        [Fact]
        public void TheManagerLoadsTheGroupsPluginsWithTheirContextAndUnloadsThem()
        {
            // The manager is expected to find the stub plugin under this build folder, which sits
            // beside the test's own.
            ServiceCfg.InstallPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "Torritix.Obviria.ServiceShell"));
            var manager = new PluginManager(PluginGroup.Global);
            manager.LoadAsync(CancellationToken.None).Wait();

            PluginHood hood = Assert.Single(manager.PluginHoodList);
            Assert.Equal("Torritix Dock Firmware", hood.Plugin.DisplayName);
            ComponentRequestItemInfo manifest = Assert.Single(hood.Plugin.GetManifestInfoAsync(new MarshalProgress<RequestProgressInfo>(), CancellationToken.None).Result.RequestItemList);
            // The item is judged against the plugin's own context, and its file is expected under
            // the configured plugin download path.
            Assert.True(manifest.IsValid(hood.PluginContext));
            Assert.StartsWith(Settings.General.PluginDownloadPath, manifest.FilePathName);

            manager.UnloadAsync(ModuleUnloadReason.None).Wait();
            Assert.Empty(manager.PluginHoodList);
        }

        /// <summary>
        /// A file goes inside the plugin download folder, whatever its path says.
        /// </summary>
        [Theory]
        [InlineData("/srv/plugins/a/firmware.bin", true)]
        [InlineData("/srv/plugins/a/../../firmware.bin", false)]
        [InlineData("/srv/plugins-other/firmware.bin", false)]
        public void ARequestedFileIsValidOnlyInsideThePluginsDownloadFolder(string filePathName, bool valid)
        {
            // The second path climbs out with "..", and the third shares the folder's name only as
            // a text prefix, so both are expected to be refused. A plain starts-with test on the
            // text would accept the third.
            var item = new ComponentRequestItemInfo { RequestUri = new Uri("http://127.0.0.1/firmware.bin"), FilePathName = filePathName };
            Assert.Equal(valid, item.IsValid(new PluginContext("/srv/plugins")));
        }
    }
}
