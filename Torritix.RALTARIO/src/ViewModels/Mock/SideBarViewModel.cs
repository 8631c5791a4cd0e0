/*
 * Sets the sidebar fields to fixed literal values in the constructor and builds a feedback link
 * from them.
 */
using Torritix.App.Core.Configuration;
using Torritix.RALTARIO.ViewModels.Base;
using System;
using System.Threading;

namespace Torritix.RALTARIO.ViewModels.Mock
{
    public sealed class SideBarViewModel : SideBarViewModelBase
    {
        public SideBarViewModel()
        {
            ModelName = "Precision 7510";
            ServiceTag = "7W35N62";
            LastCheckForUpdates = DateTime.Now;
            LastInstallUpdates = DateTime.Now;
            AppLanguageId = 1;

            IsAppIdle = false;
            Version = "versioTest";
            ModelValue = "Test";
            // Svctag copies ServiceTag, so it must come after that assignment.
            Svctag = ServiceTag;
            Bios = "bios";
            OsInfo = "osInfo";
            OsLanguageSetting = Thread.CurrentThread.CurrentUICulture.Name;
            // Fills DCUCfg.FeedbackURL with seven arguments in order, from the language id to the
            // UI culture name, so it must run after all of them are assigned.
            FeedbackLinkUrl = string.Format(DCUCfg.FeedbackURL, AppLanguageId, Version, ModelName, ServiceTag, Bios, OsInfo, OsLanguageSetting);
        }
    }
}
