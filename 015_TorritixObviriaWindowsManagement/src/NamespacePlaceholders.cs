namespace Torritix.Obviria.WindowsManagement.Util { internal static class NamespacePlaceholder { } }
namespace Torritix.Obviria.WindowsManagement.Configuration { internal static class NamespacePlaceholder { } }
