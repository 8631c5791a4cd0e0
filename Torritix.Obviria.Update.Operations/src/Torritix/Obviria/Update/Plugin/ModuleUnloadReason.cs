namespace Torritix.Obviria.Update.Plugin
{
    /// <summary>
    /// Why plugins are unloaded: the module goes away, or an apply replaces them.
    /// </summary>
    public enum ModuleUnloadReason
    {
        None,
        Apply
    }
}
