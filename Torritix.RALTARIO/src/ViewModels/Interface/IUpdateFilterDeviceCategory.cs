namespace Torritix.RALTARIO.ViewModels.Interface
{
	/// <summary>
	/// Interface for filtering update on Device Category.
	/// </summary>
	public interface IUpdateFilterDeviceCategory
	{ 
		// Audio, Chipset, Input, Network, Storage, Video, Other
		bool IsAudioSelected { get; set; }
		/// <summary>
		/// Each IsXSelected has an IsXSelectedEnabled that decides whether it can be changed.
		/// </summary>
		bool IsChipsetSelected { get; set; }
		bool IsInputSelected { get; set; }
		bool IsNetworkSelected { get; set; }
		bool IsStorageSelected { get; set; }
		bool IsVideoSelected { get; set; }
		bool IsDeviceCategoryOtherSelected { get; set; }
		bool IsAudioSelectedEnabled { get; }
		bool IsChipsetSelectedEnabled { get; }
		bool IsInputSelectedEnabled { get; }
		bool IsNetworkSelectedEnabled { get; }
		bool IsStorageSelectedEnabled { get; }
		bool IsVideoSelectedEnabled { get; }
		bool IsDeviceCategoryOtherSelectedEnabled { get; }
	}
}
