/*
 * Applicability sources: Catalog is zero and Inventory is one.
 */
namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects
{
    public enum SystemApplicabilityType
    {
        Catalog,

        Inventory
    }
}
