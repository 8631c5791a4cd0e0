namespace Torritix.RALTARIO.ViewModels.Interface
{
    /// <summary>
    /// Marker interface; the locator registers a class for it only because the class implements
    /// IViewModel through this interface.
    /// </summary>
    public interface IAdvancedDriverRestoreSettingsViewModel : IViewModel
    {

    }
}
