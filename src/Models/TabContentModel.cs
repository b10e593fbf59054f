/*
 * Holds the same group, entity and product ids that RelatedProductItemMap maps, plus a form id.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Models
{
    public record TabContentModel : BaseNopModel
    {
        public int EntityGroupId { get; set; }
        public int EntityId { get; set; }
        public int ProductId { get; set; }
        public string FormId { get; set; }
    }
}
