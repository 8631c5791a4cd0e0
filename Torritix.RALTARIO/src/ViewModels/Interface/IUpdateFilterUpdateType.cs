namespace Torritix.RALTARIO.ViewModels.Interface
{
	/// <summary>
	/// Interface for filtering updates on Update Type
	/// </summary>
	public interface IUpdateFilterUpdateType
	{
		// Driver, Application, Bios, Firmware, Utility, Other
		bool IsDriverSelected { get; set; }
		/// <summary>
		/// Covers the same type groups as listed above, each with its own flag.
		/// </summary>
		bool IsApplicationSelected { get; set; }
		bool IsBiosSelected { get; set; }
		bool IsFirmwareSelected { get; set; }
		bool IsUtilitySelected { get; set; }
		bool IsUpdateTypeOtherSelected { get; set; }
		/// <summary>
		/// Read-only; each one reports whether its matching selection can be changed.
		/// </summary>
		bool IsDriverSelectedEnabled { get; }
		bool IsApplicationSelectedEnabled { get; }
		bool IsBiosSelectedEnabled { get; }
		bool IsFirmwareSelectedEnabled { get; }
		bool IsUtilitySelectedEnabled { get; }
		bool IsUpdateTypeOtherSelectedEnabled { get; }
	}
}
