/*
 * Immutable summary of an update run, fixed at construction: total, succeeded and failed counts
 * and whether a restart is needed.
 */
using Torritix.GUI.Core.Constants;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public class UpdateResult
    {
        public UpdateResult(int total, int succeeded, int failed, bool restart)
        {
            Total = total;
            Succeeded = succeeded;
            Failed = failed;
            IsRestartRequired = restart;
        }

        public int Total { get; private set; }
        
        public int Succeeded { get; private set; }
        
        public int Failed { get; private set; }

        public bool IsRestartRequired { get; private set; }

        /// <summary>
        /// Only Failed is checked. For example, Total 5, Succeeded 3, Failed 0 still counts as all
        /// successful.
        /// </summary>
        public bool AllSuccessful { get { return Failed == 0; } }
    }
}
