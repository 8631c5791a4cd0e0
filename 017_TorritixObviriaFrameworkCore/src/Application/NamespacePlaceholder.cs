namespace Torritix.Obviria.FrameworkCore.Application { internal static class NamespacePlaceholder { } }
