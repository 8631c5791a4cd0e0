using Torritix.Clarity.MVVM;
using Torritix.Obviria.UserSettings.Configuration.Constants;
using Torritix.RALTARIO.ViewModels.Interface;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// The first-run setup: the user picks the recommended automatic schedule or none. The choice
    /// goes to the schedule tab's view model, which the setup dialog's OK saves.
    /// </summary>
    public class SetupViewModelBase : ViewModel, ISetupViewModel
    {
        private bool _useReccomendedScheduleDefaults = true;
        private bool _schedulerOff;

        public bool UseReccomendedScheduleDefaults
        {
            get { return _useReccomendedScheduleDefaults; }
            set
            {
                SetProperty(ref _useReccomendedScheduleDefaults, value);
                if (value)
                {
                    var schedule = App.Current.ViewModelLocator.ScheduleTabViewModel;
                    schedule.ScheduleMode = ScheduleModeOption.Auto;
                    schedule.AutomationMode = AutomationModes.Notify;
                    SchedulerOff = false;
                }
            }
        }

        public bool SchedulerOff
        {
            get { return _schedulerOff; }
            set
            {
                SetProperty(ref _schedulerOff, value);
                if (value)
                {
                    App.Current.ViewModelLocator.ScheduleTabViewModel.ScheduleMode = ScheduleModeOption.Manual;
                    UseReccomendedScheduleDefaults = false;
                }
            }
        }
    }
}
