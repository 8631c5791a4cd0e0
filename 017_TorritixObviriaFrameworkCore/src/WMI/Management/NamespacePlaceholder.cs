namespace Torritix.Obviria.FrameworkCore.WMI.Management { internal static class NamespacePlaceholder { } }
