using System;

namespace Torritix.Obviria.Configuration
{
    /// <summary>The exception that is thrown when a configuration error has occurred.</summary>
    public class ConfigurationException : Exception
    {
        /// <summary>Initializes a new instance of the <see cref="ConfigurationException" /> class.</summary>
        public ConfigurationException()
        {
        }

        /// <summary>Initializes a new instance of the <see cref="ConfigurationException" /> class with a specified error message.</summary>
        /// <param name="message">The message that describes the error.</param>
        public ConfigurationException(string message)
            : base(message)
        {
        }

        /// <summary>Initializes a new instance of the <see cref="ConfigurationException" /> class with a specified error message and a reference to the inner exception that is the cause of this exception.</summary>
        /// <param name="message">The error message that explains the reason for the exception.</param>
        /// <param name="innerException">The exception that is the cause of the current exception, 
        /// or a null reference (Nothing in Visual Basic) if no inner exception is specified.</param>
        public ConfigurationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
