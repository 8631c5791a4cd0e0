namespace Torritix.Obviria.FrameworkCore.WMI.CIMv2.Win32 { internal static class NamespacePlaceholder { } }
