/*
 * Component urgency levels numbered from 1: Recommended 1, Urgent 2, Optional 3; zero has no name.
 */
namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.UpdatesAnalyzer.UpdateObjects
{
    public enum ComponentUrgencyType
    {
        Recommended = 1,

        Urgent,

        Optional
    }
}
