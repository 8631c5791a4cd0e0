/*
 * Declares a void delegate type whose handlers take an Exception.
 */
namespace Torritix.RALTARIO.ViewModels.Extensions
{
    using System;
    public delegate void InternalUpdateFatalErrorCallback(Exception ex);
}
