namespace Torritix.Obviria.FrameworkCore.ApplicationModel { internal static class NamespacePlaceholder { } }
