using System;
using System.Threading;

namespace Torritix.Obviria.FrameworkCore
{
    public interface IReferenceCountable
    {
        int AddRef();
        int Release(object state);
    }

    /// <summary>
    /// A reference count that starts at 1 (the creator's reference) and calls back with the
    /// releasing state when it drops to 0.
    /// </summary>
    public sealed class ReferenceCountable<TOwner> : IReferenceCountable
    {
        private readonly Action<object> _OnReleased;
        private int _Count = 1;

        public ReferenceCountable(Action<object> onReleased)
        {
            _OnReleased = onReleased;
        }

        public int AddRef()
        {
            return Interlocked.Increment(ref _Count);
        }

        public int Release(object state)
        {
            int count = Interlocked.Decrement(ref _Count);
            if (count == 0)
            {
                _OnReleased(state);
            }
            return count;
        }
    }
}
