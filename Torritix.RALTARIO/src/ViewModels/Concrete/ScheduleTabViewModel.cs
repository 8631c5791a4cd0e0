/*
 * Sealed concrete schedule tab view model, declared with no members.
 */
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public sealed class ScheduleTabViewModel : ScheduleTabViewModelBase
    {
    }
}
