using System;
using Torritix.Obviria.FrameworkCore.RequestHandler;

namespace Torritix.RALTARIO.Toast
{
    /// <summary>
    /// Handles the activation URIs of the packaged app's notifications,
    /// "...://toasthandler/[toast name/]command id": it runs the command on ToastResultViewModel
    /// and returns its ToastResult (true: the notification is done, the program need not stay).
    /// </summary>
    public class ToastPathHandlerFactory : IPathHandlerFactory
    {
        public IPathHandler GetHandler(string path)
        {
            return new ToastPathHandler();
        }

        private sealed class ToastPathHandler : IPathHandler
        {
            public object Handle(Uri uri)
            {
                string[] segments = uri.AbsolutePath.Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                var toast = App.Current.ViewModelLocator.ToastResultViewModel;
                if (segments.Length > 1)
                {
                    toast.ToastName = Uri.UnescapeDataString(segments[0]);
                }
                toast.CommandId = segments.Length > 0 ? Uri.UnescapeDataString(segments[segments.Length - 1]) : string.Empty;
                return toast.ToastResult;
            }
        }
    }
}
