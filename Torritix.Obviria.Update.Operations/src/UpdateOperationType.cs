/*
 * Update operation kinds for getting PDK updates, with or without custom lists; values start at 1.
 */
namespace Torritix.Obviria.Update.Operations
{
    public enum UpdateOperationType
    {
        GetPdkUpdates = 1,
        GetPdkUpdatesIgnoreCustomLists = 2,
    }
}
