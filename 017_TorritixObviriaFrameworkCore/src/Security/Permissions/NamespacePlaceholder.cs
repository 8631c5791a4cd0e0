namespace Torritix.Obviria.FrameworkCore.Security.Permissions { internal static class NamespacePlaceholder { } }
