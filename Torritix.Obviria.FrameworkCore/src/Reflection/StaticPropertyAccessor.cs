using System.Reflection;

namespace Torritix.Obviria.FrameworkCore.Reflection
{
    /// <summary>
    /// Reads and writes one static property through reflection.
    /// </summary>
    public abstract class StaticPropertyAccessor<T>
    {
        protected StaticPropertyAccessor(PropertyInfo propertyInfo)
        {
            PropertyInfo = propertyInfo;
        }

        public PropertyInfo PropertyInfo { get; }

        public bool CanWrite
        {
            get { return PropertyInfo.CanWrite; }
        }

        public T GetValue()
        {
            return (T)PropertyInfo.GetValue(null);
        }

        protected virtual void SetValue(T value)
        {
            PropertyInfo.SetValue(null, value);
        }
    }
}
