/*
 * Holds a single settable BIOS password string, which starts null.
 */
namespace Torritix.RALTARIO.CLI.Configuration
{
    class BiosPassword
    {
        public string BIOSPassword { get; set; }
    }
}
