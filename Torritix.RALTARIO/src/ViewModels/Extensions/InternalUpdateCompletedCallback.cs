/*
 * Declares a void delegate type whose handlers take an InternalUpdateResults value.
 */
namespace Torritix.RALTARIO.ViewModels.Extensions
{
	public delegate void InternalUpdateCompletedCallback(InternalUpdateResults results);
}
