// Stands in for the Windows Runtime's Windows.Storage.ApplicationData (Windows.winmd), whose local
// folder the GUI (Torritix.RALTARIO, App.cs) keeps its data in: here the user's local application
// data folder.
using System;

namespace Windows.Storage
{
    /// <summary>
    /// Stands in for Windows.Storage.ApplicationData: the app's local data folder.
    /// </summary>
    public sealed class ApplicationData
    {
        private ApplicationData()
        {
            LocalFolder = new StorageFolder(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
        }

        public static ApplicationData Current { get; } = new ApplicationData();

        public StorageFolder LocalFolder { get; }
    }

    public sealed class StorageFolder
    {
        internal StorageFolder(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
