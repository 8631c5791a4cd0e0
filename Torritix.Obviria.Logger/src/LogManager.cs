using System;
using System.Linq;
using System.Reflection;
using log4net.Repository.Hierarchy;
using Torritix.Obviria.Logger.Appender;

namespace Torritix.Obviria.Logger
{
    public static class LogManager
    {
        /// <summary>
        /// Loggers may be created before Configure: log4net looks the appenders up at log time.
        /// </summary>
        public static ILog GetLogger(Type type)
        {
            return new Log(log4net.LogManager.GetLogger(type.Assembly, type).Logger);
        }

        /// <summary>
        /// Adds the appenders to the log4net repository of the assembly. Every assembly without a
        /// log4net repository attribute shares the domain's default repository, so loggers from
        /// any assembly in this AppDomain reach them. Each call adds to the earlier ones.
        /// </summary>
        public static void Configure(Assembly assembly, params LogAppender[] appenders)
        {
            var repository = (Hierarchy)log4net.LogManager.GetRepository(assembly);

            // Custom levels (e.g. 22000) sit below log4net's default root level Debug (30000).
            repository.Root.Level = log4net.Core.Level.All;

            log4net.Config.BasicConfigurator.Configure(repository, appenders.Select(appender => appender.Build()).ToArray());
        }
    }
}
