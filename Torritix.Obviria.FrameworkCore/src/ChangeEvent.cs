using System;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore
{
    public static class ChangeEvent
    {
        /// <summary>
        /// Sets the field to next. Only when the value differs, changing runs before the store and
        /// changed after it. after always runs and gets whether it changed. Any callback may be null.
        /// </summary>
        public static bool Report<T>(ref T field, T next, Action<ValueChangeEventArgs<T>> changing, Action<ValueChangeEventArgs<T>> changed, Action<bool> after)
        {
            bool isChanged = !EqualityComparer<T>.Default.Equals(field, next);
            if (isChanged)
            {
                var eventArgs = new ValueChangeEventArgs<T>(next);
                changing?.Invoke(eventArgs);
                field = next;
                changed?.Invoke(eventArgs);
            }
            after?.Invoke(isChanged);
            return isChanged;
        }
    }
}
