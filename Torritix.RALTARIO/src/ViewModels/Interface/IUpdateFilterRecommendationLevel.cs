namespace Torritix.RALTARIO.ViewModels.Interface
{
	/// <summary>
	/// Interface for filtering update based on Recommendation level
	/// </summary>
	public interface IUpdateFilterRecommendationLevel
	{
		// Critical, Recommended, Optional
		bool IsCriticalUpdatesSelected { get; set; }
		/// <summary>
		/// Maps to the urgency groups Critical, Recommended and Optional.
		/// </summary>
		bool IsRecommendedUpdatesSelected { get; set; }
		bool IsOptionalUpdatesSelected { get; set; }
		/// <summary>
		/// Read-only; reports whether each checkbox can be changed.
		/// </summary>
		bool IsCriticalUpdatesEnabled { get; }
		bool IsRecommendedUpdatesEnabled { get; }
		bool IsOptionalUpdatesEnabled { get; }
	}
}
