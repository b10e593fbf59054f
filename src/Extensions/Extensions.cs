/*
 * Turns a list of strings into dropdown options that use each string as both text and value, and
 * marks as selected any entry that matches the given value, ignoring case.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Extensions
{
    public static class Extensions
    {
        public static List<SelectListItem> ToSelectList(this IList<string> list, string selected = "")
        {
            var items = new List<SelectListItem>();
            // A null list throws here. If nothing matches, no option is selected, and if several
            // entries match, all of them are marked.
            foreach (string c in list)
                items.Add(new SelectListItem()
                {
                    Text = c,
                    Value = c,
                    Selected = c.Equals(selected ?? string.Empty, System.StringComparison.InvariantCultureIgnoreCase),
                });

            return items;
        }
    }
}
