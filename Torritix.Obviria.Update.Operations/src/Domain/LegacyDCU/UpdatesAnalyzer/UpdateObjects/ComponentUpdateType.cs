/*
 * Update component categories numbered from zero, with Unknown as the last value, 6.
 */
namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects
{
    public enum ComponentUpdateType
    {
        Application,
        BIOS,
        Driver,
        Firmware,
        Patch,
        Utility,
        Unknown
    }
}
