using System;

namespace Torritix.Obviria.Configuration
{
    ///<summary>When decorating a config property with this attribute, the property is no longer serialized during export.</summary>
    ///<remarks>It does not ignore the property when setting config property values during import operation.</remarks>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ExportIgnoreAttribute : Attribute
    {
        ///<summary>Constructs an instance of this class.</summary>
        public ExportIgnoreAttribute()
        {
        }
    }
}
