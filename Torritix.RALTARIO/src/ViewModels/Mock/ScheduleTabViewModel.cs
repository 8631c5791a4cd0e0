/*
 * Declares a schedule tab view model whose schedule and automation mode flags are constant.
 */
using Torritix.RALTARIO.ViewModels.Base;
using System.Diagnostics.CodeAnalysis;

[assembly: SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Scope = "member", Target = "Torritix.DCU.ViewModels.Mock.ScheduleTabViewModel.#.ctor()")]

namespace Torritix.RALTARIO.ViewModels.Mock
{
    public sealed class ScheduleTabViewModel : ScheduleTabViewModelBase
    {
        /// <summary>
        /// Both getters return true and have no setter, so the two modes always report enabled.
        /// </summary>
        public bool IsScheduleModeEnabled { get { return true; } }
        public bool IsAutomationModeEnabled { get { return true; } }

        public ScheduleTabViewModel()
        {            
        }
    }
}
