using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Torritix.RALTARIO.ViewModels.Base;
using Torritix.GUI.Core.Constants;
using Torritix.GUI.Core.Converters;

namespace Torritix.RALTARIO.Converters
{
	/// <summary>
	/// Converts a <see cref="List{UpdateComponentViewModel}"/> to a formatted <see cref="string"/>.
	/// </summary>
	[ValueConversion(typeof(List<UpdateComponentViewModel>), typeof(string))]
	public class UpdateListToSummaryTextConverter : IValueConverter
	{
		/// <summary>
		/// Determines the total size of all specified <paramref name="updates"/>.
		/// </summary>
		/// <param name="updates">The updates.</param>
		private long GetSize(List<UpdateComponentViewModel> updates)
		{
			// Sums as long, so a selection larger than 2 GB in total does not overflow; an empty
			// list gives 0.
			return updates.Sum(update => update.Info.DownloadSize);
		}

		/// <summary>
		/// Gets the list of selected updates from the list of specified <paramref name="updates"/>.
		/// </summary>
		/// <param name="updates">The updates.</param>
		private List<UpdateComponentViewModel> GetSelected(List<UpdateComponentViewModel> updates)
		{
			// Returns a new list; the caller counts and sums this copy, not the bound list.
			return updates.FindAll(update => update.IsSelected);
		}

		/// <summary>
		/// Gets the total number of updates from the specified <paramref name="updates"/>.
		/// </summary>
		/// <param name="updates">The updates.</param>
		private int GetTotal(List<UpdateComponentViewModel> updates)
		{
			return updates.Count;
		}

		#region IValueConverter Members

		/// <summary>
		/// Converts a value. 
		/// </summary>
		/// <param name="value">The value produced by the binding source.</param>
		/// <param name="targetType">The type of the binding target property.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Stays empty when the value is not a List of UpdateComponentViewModel, so a null or
			// other binding source shows blank text.
			string retVal = string.Empty;

			// Uses "as" so any other source type yields null instead of throwing.
			List<UpdateComponentViewModel> updates = value as List<UpdateComponentViewModel>;

			// Populate some locals
			if (updates != null)
			{
				int total;
				List<UpdateComponentViewModel> selected;
				int selectedRows;

				// The convert operation is specific to the urgency type when one is passed as parameter
				if (parameter is ComponentUrgencyType) // Urgency case
				{
					// Total counts every update in the list, selected or not; for example 2 of 5
					// selected shows 2 and 5.
					total = GetTotal(updates);
					selected = GetSelected(updates);
					selectedRows = selected.Count;
					// Only the three named urgencies produce text; any other value falls to
					// default and leaves the text empty.
					switch ((ComponentUrgencyType)parameter)
					{
						case ComponentUrgencyType.Critical:
							// The "Format1" resources take a third argument for size, so they are
							// used only when something is selected; "Format2" takes just the two
							// counts.
							if (selectedRows > 0)
							{
								long size = GetSize(selected);
								// The byte count is passed to ByteSizeConverter as a string, not a
								// number, and formatted with the binding culture.
								retVal = string.Format((string)App.Current.FindResource("localCriticalUpdatesFormat1"), selectedRows, total, _bytes.Convert(size.ToString(), typeof(string), null, culture));
							}
							else
							{
								retVal = string.Format((string)App.Current.FindResource("localCriticalUpdatesFormat2"), selectedRows, total);
							}
							break;
						case ComponentUrgencyType.Recommended:
							if (selectedRows > 0)
							{
								long size = GetSize(selected);
								retVal = string.Format((string)App.Current.FindResource("localRecommendedUpdatesFormat1"), selectedRows, total, _bytes.Convert(size.ToString(), typeof(string), null, culture));
							}
							else
							{
								retVal = string.Format((string)App.Current.FindResource("localRecommendedUpdatesFormat2"), selectedRows, total);
							}
							break;
						case ComponentUrgencyType.Optional:
							if (selectedRows > 0)
							{
								long size = GetSize(selected);
								retVal = string.Format((string)App.Current.FindResource("localOptionalUpdatesFormat1"), selectedRows, total, _bytes.Convert(size.ToString(), typeof(string), null, culture));
							}
							else
							{
								retVal = string.Format((string)App.Current.FindResource("localOptionalUpdatesFormat2"), selectedRows, total);
							}
							break;
						default:
							break;
					}
				}
				else // General case
				{
					// Used when no urgency parameter is bound, summarising the whole list with the
					// "localSelectedUpdates" resources.
					total = GetTotal(updates);
					List<UpdateComponentViewModel> selectedList = GetSelected(updates);
					int selectedCount = selectedList.Count;
					if (selectedCount > 0)
					{
						long size = GetSize(selectedList);
						retVal = string.Format((string)App.Current.FindResource("localSelectedUpdatesFormat1"), selectedCount, total, _bytes.Convert(size.ToString(), typeof(string), null, culture));
					}
					else
					{
						retVal = string.Format((string)App.Current.FindResource("localSelectedUpdatesFormat2"), selectedCount, total);
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// Converts a value back; not supported.
		/// </summary>
		/// <param name="value">The value that is produced by the binding target.</param>
		/// <param name="targetType">The type to convert to.</param>
		/// <param name="parameter">The converter parameter to use.</param>
		/// <param name="culture">The culture to use in the converter.</param>
		/// <returns>A converted value. If the method returns null, the valid null value is used.</returns>
		public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// One-way converter; bindings that write back to the source fail here.
			throw new System.NotSupportedException();
		}

		#endregion

		/// <summary>
		/// Formats a byte count into a readable size.
		/// </summary>
		private ByteSizeConverter _bytes = new ByteSizeConverter();
	}
}
