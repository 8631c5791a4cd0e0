using System.Threading.Tasks;
using Torritix.Obviria.Logger;
using Torritix.Obviria.Update;

namespace Torritix.Obviria.ServiceShell.Notifications
{
    public enum NotificationResult
    {
        NotDisplayed,
        Displayed
    }

    /// <summary>
    /// Notifications to the logged-on user. The service has no user session to show them in
    /// here, so they are written to the service log and reported as not displayed.
    /// </summary>
    public static class AppNotifications
    {
        private static readonly ILog _Logger = LogManager.GetLogger(typeof(AppNotifications));

        public static Task<NotificationResult> QueueEvent(ApplicationInfo applicationInfo, NotificationType notificationType)
        {
            _Logger.Info($"Notification '{notificationType}' for '{applicationInfo?.Name}' not displayed: no user session");
            return Task.FromResult(NotificationResult.NotDisplayed);
        }
    }
}
