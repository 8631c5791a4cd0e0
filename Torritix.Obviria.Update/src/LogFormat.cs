/*
 * Log format choices: Unknown, the zero value an unset field holds, and MFormat.
 */
namespace Torritix.Obviria.Update
{
    public enum LogFormat
    {
        Unknown,
        MFormat
    }
}
