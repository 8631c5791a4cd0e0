/*
 * Container states: unset, serving recent requests, or idle past the timeout.
 */
namespace Torritix.Obviria.ServiceShell.Loader
{
    public enum ServiceState
    {
        Undefined = 0,
        Active = 1,
        Idle = 2,
    }
}
