/*
 * Sealed concrete view model; all of its behavior comes from its base.
 */
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Concrete
{
    public sealed class ImportExportTabViewModel : ImportExportTabViewModelBase
    {
    }
}
