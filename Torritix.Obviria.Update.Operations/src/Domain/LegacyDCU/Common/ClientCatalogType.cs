/*
 * Catalog kinds as single-bit flags, so several combine in one value, for example Pdk | Isv = 5.
 */
namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common
{
    using System;

    [Flags]
    public enum ClientCatalogType
    {
        Pdk = 1,
        CustomPdk = 2,
        Isv = 4,
    }
}
