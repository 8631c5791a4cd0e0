/*
 * Keeps CatalogsPath as the list of locations and Locations as its mirror, which FillLocations
 * clears and rebuilds each time the setter runs. Both adding and removing build a new array and
 * assign it through that setter, so the change is notified and the mirror is refreshed. Each
 * change to the typed path is validated at once; AddCatalog treats a non-empty validation message
 * as a reason not to add.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows.Input;
using Torritix.Clarity.MVVM;
using Torritix.Obviria.UserSettings.Configuration;
using Torritix.RALTARIO.ViewModels.Extensions;
using Torritix.RALTARIO.ViewModels.Interface;

namespace Torritix.RALTARIO.ViewModels.Base
{
    /// <summary>
    /// The catalog locations of the general settings tab (Settings.General.CatalogsPath, saved by
    /// property name). A location is an http(s) address or a catalog file that exists.
    /// </summary>
    public class SourceLocationSettingsViewModelBase : ViewModel, ISourceLocationSettingsViewModel
    {
        /// <summary>
        /// The starting value is read from the stored settings once, when the view model is
        /// created.
        /// </summary>
        private string[] _catalogsPath = Settings.General.CatalogsPath;
        private string _customCatalogPath = string.Empty;
        private string _catalogPathValidationMessage = string.Empty;
        private DelegateCommand _addCatalogCommand;
        private DelegateCommand<LocationItem> _removeCatalogCommand;

        public SourceLocationSettingsViewModelBase()
        {
            // The collection must exist before FillLocations, which clears and refills it.
            Locations = new ObservableCollection<LocationItem>();
            FillLocations();
        }

        public ObservableCollection<LocationItem> Locations { get; }

        public string[] CatalogsPath
        {
            get { return _catalogsPath; }
            set
            {
                // A null value is turned into an empty array, so FillLocations, Contains and Where
                // never see null; the mirror is rebuilt even when SetProperty finds the value
                // unchanged.
                SetProperty(ref _catalogsPath, value ?? new string[0]);
                FillLocations();
            }
        }

        public bool IsAddNewCatalogEnabled
        {
            // The value is recomputed on each read: true only for an administrator while settings
            // are not locked.
            get { return Common.IsControlEnabled(); }
        }

        /// <summary>
        /// Empty while the typed path is empty or valid.
        /// </summary>
        public string CatalogPathValidationMessage
        {
            get { return _catalogPathValidationMessage; }
            private set { SetProperty(ref _catalogPathValidationMessage, value); }
        }

        public string CustomCatalogPath
        {
            get { return _customCatalogPath; }
            set
            {
                SetProperty(ref _customCatalogPath, value ?? string.Empty);
                CatalogPathValidationMessage = _customCatalogPath.Length == 0 || IsValidLocation(_customCatalogPath)
                    ? string.Empty
                    : (string)App.Current.FindResource("localCatalogPathInvalid");
            }
        }

        /// <summary>
        /// Adds the typed location to the list, once.
        /// </summary>
        public ICommand AddCatalogCommand
        {
            get
            {
                if (_addCatalogCommand == null)
                {
                    _addCatalogCommand = new DelegateCommand(AddCatalog);
                }
                return _addCatalogCommand;
            }
        }

        public ICommand RemoveCatalogCommand
        {
            get
            {
                if (_removeCatalogCommand == null)
                {
                    // Removes every entry exactly (case-sensitively) equal to the item's path; for
                    // a null item, only null entries are dropped.
                    _removeCatalogCommand = new DelegateCommand<LocationItem>(item => CatalogsPath = CatalogsPath.Where(path => path != item?.Path).ToArray());
                }
                return _removeCatalogCommand;
            }
        }

        private void AddCatalog()
        {
            string path = CustomCatalogPath.Trim();
            // Whitespace-only input trims to length 0 and is ignored; the box keeps its text.
            if (path.Length == 0 || !string.IsNullOrEmpty(CatalogPathValidationMessage))
            {
                return;
            }
            // The duplicate check ignores case, so "C:\Cat.xml" and "c:\cat.xml" count as one; the
            // box is still cleared.
            if (!CatalogsPath.Contains(path, StringComparer.OrdinalIgnoreCase))
            {
                CatalogsPath = CatalogsPath.Concat(new[] { path }).ToArray();
            }
            // Going through the setter also resets the validation message to empty.
            CustomCatalogPath = string.Empty;
        }

        private void FillLocations()
        {
            Locations.Clear();
            foreach (string path in _catalogsPath)
            {
                Locations.Add(new LocationItem(path));
            }
        }

        private static bool IsValidLocation(string path)
        {
            // A local path such as C:\cat.xml parses as a file: URI, so it fails the scheme test
            // and is checked with File.Exists.
            if (Uri.TryCreate(path.Trim(), UriKind.Absolute, out Uri uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
            {
                return true;
            }
            // File.Exists is false for directories and for paths that cannot be read or are
            // malformed.
            return File.Exists(path.Trim());
        }
    }
}
