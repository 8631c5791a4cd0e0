using System;
using System.ComponentModel;
using Torritix.GUI.Core.Constants;

namespace Torritix.RALTARIO.ViewModels.Interface
{
	/// <summary>
	/// Provides an interface for the SideBar View Model.
	/// </summary>
	public interface ISideBarViewModel : IViewModel, INotifyPropertyChanged
	{
		/// <summary>
		/// Gets the name of the model.
		/// </summary>
		string ModelName { get; }

		/// <summary>
		/// Gets the service tag.
		/// </summary>
		string ServiceTag { get; }

		/// <summary>
		/// Gets the last check for updates.
		/// </summary>
		DateTime LastCheckForUpdates { get; }

		/// <summary>
		/// Time of the last update install, shown beside LastCheckForUpdates.
		/// </summary>
		DateTime LastInstallUpdates { get; }

		SystemType SystemType { get; }

		/// <summary>
		/// Links and actions rely on this being true.
		/// </summary>
		bool IsAppIdle { get; }

		/// <summary>
		/// Re-reads the system values shown on the sidebar.
		/// </summary>
		void Refresh();

		bool IsLinksEnabled { get; set; }
	}
}
