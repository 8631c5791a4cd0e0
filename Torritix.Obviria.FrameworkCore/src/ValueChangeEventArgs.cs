using System;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Tells the new value of a change. Serializable, since it crosses AppDomains.
    /// </summary>
    [Serializable]
    public class ValueChangeEventArgs<T> : EventArgs
    {
        public ValueChangeEventArgs(T next)
        {
            Next = next;
        }

        public T Next { get; }
    }

    public delegate void ValueChangeEventHandler<T>(object sender, ValueChangeEventArgs<T> e);
}
