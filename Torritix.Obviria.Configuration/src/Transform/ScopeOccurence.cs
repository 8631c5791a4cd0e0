/*
 * Two positions a scope can take: its beginning or its ending.
 */
namespace Torritix.Obviria.Configuration.Transform
{
    internal enum ScopeOccurence
    {
        Beginning,
        Ending,
    }
}
