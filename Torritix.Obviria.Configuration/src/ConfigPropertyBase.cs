using System;
using Torritix.Obviria.FrameworkCore;

namespace Torritix.Obviria.Configuration
{
    /// <summary>
    /// Defines the type of value that will be returned by ConfigProperty.Value.
    /// </summary>
    enum ValueGist
    {
        /// <summary>
        /// Selects the value declared as the property's default.
        /// </summary>
        Default = 0,
        /// <summary>
        /// Selects the value that was explicitly set.
        /// </summary>
        Custom = 1,
    }

    interface IConfigValue
    {
        Object Value { get; }
        /// <summary>
        /// Nullable so that a value can leave it unknown whether it is the default.
        /// </summary>
        Nullable<Boolean> IsDefault { get; }
    }

    /// <summary>
    /// Base configuration property data that is Type independent.
    /// </summary>
    interface IConfigProperty
    {
        /// <summary>
        /// Full logical name of the configuration property.
        /// </summary>
        String Name { get; }

        /// <summary>
        /// Reset ClassicConfigProperty to default value.
        /// </summary>
        void Reset();

        /// <summary>
        /// Return property object type.
        /// </summary>
        Type GetPropertyType();

        /// <summary>
        /// Get current value of the property.
        /// </summary>
        IConfigValue GetValue();

        /// <summary>
        /// Sets value to the property. Pass null to set property to its default value.
        /// </summary>
        /// <param name="value">
        /// New property value, null for property's default, or <b>DBNull.Value</b> to clear property.
        /// </param>
        void SetValue(object value);
    }
}
