/*
 * Stores a progress stage's total time, set directly or summed from per-item durations, with each
 * setter replacing the other's state.
 */
using System;
using System.Linq;
using static Torritix.Obviria.Update.UpdateConstants;

namespace Torritix.Obviria.Update
{
	internal sealed class StubStageInfo
	{
		public ProgressStage Stage { get; set; }

		public TimeSpan Duration
		{
			get { return _Duration; }
			set
			{
				// Drops any item list, because its summed durations would no longer match the new
				// value.
				_ItemInfoArray = null;
				_Duration = value;
			}
		}
		TimeSpan _Duration;

		public StubItemInfo[] ItemInfoArray
		{
			get { return _ItemInfoArray; }
			set
			{
				// Null gives zero, and items of 2s and 3s give a 5s total.
				_Duration = (value == null)
					? TimeSpan.Zero
					: value.Aggregate(TimeSpan.Zero, (current, next) => (current + next.Duration));
				_ItemInfoArray = value;
			}
		}
		StubItemInfo[] _ItemInfoArray;
	}

	internal sealed class StubItemInfo
	{
		public string ItemName { get; set; }

		public TimeSpan Duration { get; set; }
	}
}
