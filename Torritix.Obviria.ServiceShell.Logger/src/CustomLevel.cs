/*
 * Three Activity.log levels, ordered by value: Debug 22000, then Diagnostic 25000, then Normal
 * 28000.
 */
using Torritix.Obviria.Logger;

namespace Torritix.Obviria.ServiceShell.Logger
{
    public static class CustomLevel
    {
        public static readonly LogLevel Normal = new LogLevel(28000, "Normal");
        public static readonly LogLevel Diagnostic = new LogLevel(25000, "Diagnostic");
        public static readonly LogLevel Debug = new LogLevel(22000, "Debug");
    }
}
