/*
 * Works out where the inventory collector executable and its update executable live. The
 * configured install path is used when it is set; otherwise the directory of the currently
 * executing assembly is used. The update executable always sits in the same directory as the main
 * one.
 */
using Torritix.Obviria.ServiceShell.Configuration;
using System.IO;
using System.Reflection;

namespace Torritix.Obviria.Update.Operations.Domain.Models
{
    internal class InventoryCollector
    {
        public const string ExecutableName = "InvColPC.exe";
        public const string UpdateExecutableName = "InvColPC_Update.exe";

        public static string UpdateExecutablePathName => Path.Combine(Path.GetDirectoryName(ExecutablePathName), UpdateExecutableName);


        /// <summary>
        /// GetFullPath resolves a relative install path against the current working directory and
        /// normalizes it.
        /// </summary>
        public static string ExecutablePathName => Path.GetFullPath(Path.Combine(ExecutablePath, ExecutableName));


        /// <summary>
        /// A null or empty configured install path falls back to the assembly directory.
        /// </summary>
        private static string ExecutablePath =>
            !string.IsNullOrEmpty((string)ServiceCfg.InstallPath) ?
            (string)ServiceCfg.InstallPath :
            ExecutingAssemblyPath;


        private static string ExecutingAssemblyPath => Path.GetFullPath(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
    }
}
