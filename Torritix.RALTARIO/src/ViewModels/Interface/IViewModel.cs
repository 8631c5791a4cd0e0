namespace Torritix.RALTARIO.ViewModels.Interface
{
    /// <summary>
    /// Marks the view model interfaces; ViewModelLocator maps each interface derived from this one
    /// to its Concrete (or Mock) class.
    /// </summary>
    public interface IViewModel
    {
    }
}
