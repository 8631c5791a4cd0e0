/*
 * Plugin grouping values: Local is zero and Global is one.
 */
namespace Torritix.Obviria.Update.Plugin
{
    internal enum PluginGroup
    {
        Local,
        Global
    }
}
