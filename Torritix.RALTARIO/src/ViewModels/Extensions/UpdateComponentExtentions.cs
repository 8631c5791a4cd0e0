/*
 * Converts between component data and update row view models. Each direction returns a new list in
 * the input order, and a null input list throws.
 */
using System.Collections.Generic; 
using System.Linq;
using Torritix.RALTARIO.ViewModels.Base;

namespace Torritix.RALTARIO.ViewModels.Extensions
{
    public static class UpdateComponentExtentions
    {
        public static List<UpdateComponentViewModel> ToUpdateComponent(this List<ComponentInfo> components)
        {
            List<UpdateComponentViewModel> result = new List<UpdateComponentViewModel>();
            components.ForEach(component => result.Add(new UpdateComponentViewModel(component)));
            return result;
        }
        /// <summary>
        /// With onlySelected set, only rows whose IsSelected is true contribute their Info. For
        /// example, three rows with one selected give a one-item list.
        /// </summary>
        public static List<ComponentInfo> ToComponentInfo(this List<UpdateComponentViewModel> updatesList, bool onlySelected = false)
        {
            List<ComponentInfo> result = null;
            if (onlySelected)
            {
                result = updatesList.Where(update => update.IsSelected).Select(update => update.Info).ToList();
            }
            else
            {
                result = updatesList.Select(update => update.Info).ToList();
            }
            return result;
        }
    }
}
