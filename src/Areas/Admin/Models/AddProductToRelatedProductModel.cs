/*
 * Carries the entity group, entity and chosen product ids posted when products are added to
 * related products.
 */
using Nop.Web.Framework.Models;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Areas.Admin.Models;
public record AddProductToRelatedProductModel : BaseNopModel
{
    #region Ctor    

    public AddProductToRelatedProductModel()
    {
        // Starts empty rather than null, so an instance created here can be counted or added to
        // without a null check.
        SelectedProductIds = new List<int>();
    }

    #endregion

    public int EntityGroupId { get; set; }

    public int EntityId { get; set; }

    public IList<int> SelectedProductIds { get; set; }
}
