namespace Torritix.RALTARIO.ViewModels.Extensions
{
    /// <summary>
    /// A catalog location in the source location list.
    /// </summary>
    public class LocationItem
    {
        public LocationItem(string path)
        {
            Path = path;
        }

        public string Path { get; }
    }
}
