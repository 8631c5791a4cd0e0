/*
 * Catalog kinds for caching; numbering starts at 1, so Isv is 2 and zero has no name.
 */
namespace Torritix.Obviria.Update.Operations.Domain
{
    public enum CacheCatalogType
    {
        Pdk = 1,

        Isv,
    }
}
