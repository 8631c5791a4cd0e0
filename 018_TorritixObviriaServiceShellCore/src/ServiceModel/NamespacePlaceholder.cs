namespace Torritix.Obviria.ServiceShell.ServiceModel { internal static class NamespacePlaceholder { } }
