using System;
using System.Runtime.Remoting;
using System.Threading.Tasks;

namespace Torritix.Obviria.ServiceShell.Core
{
    /// <summary>
    /// A cross-domain object that lives until it is released, not for the default 5-minute lease,
    /// so an idle module keeps its container.
    /// </summary>
    public abstract class CustomLifetimeMarshalByRefObject : MarshalByRefObject
    {
        public sealed override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Disconnects the object once the current cross-domain call has returned.
        /// </summary>
        protected void ScheduleForRelease()
        {
            Task.Delay(TimeSpan.FromSeconds(1)).ContinueWith(task => RemotingServices.Disconnect(this));
        }
    }
}
