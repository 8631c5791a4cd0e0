/*
 * Package kinds: Unknown, the zero value an unset field holds, and Snapshot.
 */
namespace Torritix.Obviria.Update
{
    public enum PackageType
    {
        Unknown,
        Snapshot
    }
}
