using System;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    public static class System_Type
    {
        /// <summary>
        /// The types that enclose the given nested type, innermost first; empty for a top-level type.
        /// </summary>
        public static IEnumerable<Type> DeclaringTypes(this Type type)
        {
            for (Type declaringType = type.DeclaringType; declaringType != null; declaringType = declaringType.DeclaringType)
            {
                yield return declaringType;
            }
        }
    }
}
