/*
 * Declares the import and export tab view model with nothing beyond its base class.
 */
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Mock
{
    public sealed class ImportExportTabViewModel : ImportExportTabViewModelBase
    {
        public ImportExportTabViewModel()
        {
        }
    }
}
