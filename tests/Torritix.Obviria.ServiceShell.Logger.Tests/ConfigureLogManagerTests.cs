/*
 * Points ServiceCfg at in-memory storage and a fresh temporary folder, sets up logging with
 * ConfigureLogManager.Default, and writes an info line, an error with an exception and an activity
 * entry. It then reads both log files back. The service log must hold the first two and not the
 * activity entry, and the activity log must hold the activity as XML with its app name, data and
 * source, and not the info line.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Torritix.Obviria.Configuration;
using Torritix.Obviria.Configuration.Selector;
using Torritix.Obviria.Configuration.Storage;
using Torritix.Obviria.Logger;
using Torritix.Obviria.ServiceShell.Configuration;
using Xunit;

namespace Torritix.Obviria.ServiceShell.Logger.Tests
{
    public class ConfigureLogManagerTests
    {
        [Fact]
        public void EachLogTakesOnlyItsLevels()
        {
            string folder = Path.Combine(Path.GetTempPath(), "Torritix.Logger.Tests", Guid.NewGuid().ToString("N"));
            // The folder is set before Default is called, and both log path names are read from
            // ServiceCfg afterwards.
            ConfigManager.Configure(typeof(ServiceCfg), new FirstReadLastWriteSelector(new InMemoryStorage()));
            ServiceCfg.ApplicationData.FullPath = folder;
            ConfigureLogManager.Default();

            ILog log = LogManager.GetLogger(typeof(ConfigureLogManagerTests));
            log.Info("service line");
            log.Error("failure", new InvalidOperationException("broken"));
            log.ActivityNormal("Tests", "activity line", new LogPropertyDictionary { { "Count", 3 } });

            string serviceLog = File.ReadAllText(ServiceCfg.ApplicationData.ServiceLogPathName);
            Assert.Contains("{Torritix.Obviria.ServiceShell.Logger.Tests.ConfigureLogManagerTests->INFO} service line", serviceLog);
            Assert.Contains("System.InvalidOperationException: broken", serviceLog);
            Assert.DoesNotContain("activity line", serviceLog);

            // Activity.log is a list of LogEntry elements under one root that is never closed.
            string activityLog = File.ReadAllText(ServiceCfg.ApplicationData.ActivityLogPathName);
            // Parsing starts at the first LogEntry because the whole file, lacking a closing root
            // tag, is not well-formed XML.
            XElement entry = XElement.Parse(activityLog.Substring(activityLog.IndexOf("<LogEntry>")));
            Assert.Equal("activity line", (string)entry.Element("message"));
            Assert.Equal("Tests", (string)entry.Element("appname"));
            Assert.Equal("3", (string)entry.Element("data").Element("Count"));
            Assert.EndsWith("ConfigureLogManagerTests.EachLogTakesOnlyItsLevels", (string)entry.Element("source"));
            Assert.DoesNotContain("service line", activityLog);
        }
    }
}
