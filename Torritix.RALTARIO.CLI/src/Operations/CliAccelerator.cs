/*
 * Declares callback signatures for update and driver operations. Completion callbacks carry a list
 * of update packages, an UpdatesApplyResult or a DriverRestoreApplyResult, while the cancellation
 * and fatal-error callbacks carry the triggering Exception.
 */
using System;
using System.Collections.Generic;
using Torritix.Obviria.Update;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.Obviria.UserSettings.Configuration.Constants;

namespace Torritix.RALTARIO.CLI.Operations {
    #region Delegates

    public delegate void GetUpdatesComplete(List<TorritixUpdatePackageInfo> updates);
    public delegate void ApplyUpdatesComplete(UpdatesApplyResult applyResult);
    public delegate void ApplyUpdatesCancellation(Exception applyUpdatesCancel);
    public delegate void ADRComplete(DriverRestoreApplyResult adrResult);
    public delegate void ADRCancellation(Exception adrCancel);
    public delegate void FatalError(Exception error);
    public delegate void GetUpdatesCancellation(Exception getUpdatesCancel);
    #endregion
}
