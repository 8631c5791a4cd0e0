/*
 * Loads the third-party license text from a text resource embedded in this assembly. The file is
 * read again on every read of LicenseText.
 */
namespace Torritix.RALTARIO.ViewModels.Base
{
    using System.IO;
    using System.Reflection;

    using Clarity.MVVM;

    using RALTARIO.ViewModels.Interface;

    /// <summary>
    /// ThirdPartyLicensesTabViewModelBase class
    /// </summary>
    public class ThirdPartyLicensesTabViewModelBase : ViewModel, IThirdPartyLicensesTabViewModel
    {
        public string LicenseText
        {
            get
            {
                Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
                // The resource name is built from the namespace of the entry point's type. If the
                // resource is missing, the stream is null and StreamReader throws.
                using (Stream stream = thisExe.GetManifestResourceStream(string.Format("{0}.Resources.TextFiles.ThirdPartyLicenses.txt", thisExe.EntryPoint.DeclaringType.Namespace)))
                {
                    using (var sr = new StreamReader(stream))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
        }
    }
}
