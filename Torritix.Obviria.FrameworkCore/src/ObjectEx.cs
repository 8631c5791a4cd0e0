namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Helpers for implementing object members.
    /// </summary>
    public static class ObjectEx
    {
        /// <summary>
        /// Combines the hash codes of the values in order; a null value counts as 0.
        /// </summary>
        public static int CombineHashCode(params object[] values)
        {
            unchecked
            {
                int hash = 17;
                foreach (object value in values)
                {
                    hash = (hash * 31) + (value == null ? 0 : value.GetHashCode());
                }

                return hash;
            }
        }
    }
}
