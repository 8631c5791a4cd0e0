/*
 * Precedence list kinds as single-bit flags, so for example Blacklist | Hiddenlist combines to 10
 * in one value.
 */
namespace Torritix.Obviria.Update.Operations.Domain.LegacyDCU.Common
{
    using System;

    [Flags]
    public enum PrecedenceFlags
    {
        Ignore = 1,
        Blacklist = 2,
        Greenlist = 4,
        Hiddenlist = 8,
    }
}
