/*
 * A view model contract exposing a read-only list of ComponentInfo items, with property-change
 * notification.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Torritix.RALTARIO.ViewModels.Extensions;

namespace Torritix.RALTARIO.ViewModels.Interface
{
	public interface IReadyForInstallViewModel : IViewModel, INotifyPropertyChanged
	{
		List<ComponentInfo> SuccessfullyDownloadedUpdates { get; }
	}
}
