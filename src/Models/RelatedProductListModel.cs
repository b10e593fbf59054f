/*
 * Filter model for the related-product list, holding the chosen entity group and its dropdown
 * options. The tab-strip handler renders Configure.cshtml with a fresh instance.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Domain;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Models
{
    public record RelatedProductListModel : BaseNopModel
    {
        public RelatedProductListModel()
        {
            // The list starts empty, and SearchEntityGroupId defaults to 0.
            AvailableEntityGroups = new List<SelectListItem>();
        }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AutomaticRelatedProducts.List.EntityGroup")]
        public int SearchEntityGroupId { get; set; }
        public IList<SelectListItem> AvailableEntityGroups { get; set; }
    }
}
