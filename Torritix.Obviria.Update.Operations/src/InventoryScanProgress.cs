/*
 * Callback signature for inventory scan progress, taking the total count and the current position.
 */
namespace Torritix.Obviria.Update.Operations
{
    internal delegate void InventoryScanProgress(int total, int current);
}
