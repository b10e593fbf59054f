using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Models.Admin
{
    /// <summary>
    /// Represents item model
    /// </summary>
    public partial record RelatedProductItemModel : BaseNopEntityModel
    {
        #region Properties
        
        /// <summary>
        /// Gets or sets the entity group id
        /// </summary>
        public int EntityGroupId { get; set; }

        /// <summary>
        /// Gets or sets the entity group
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AutomaticRelatedProducts.RelatedProductItem.Fields.EntityGroup")]
        public string EntityGroup { get; set; }

        /// <summary>
        /// Gets or sets the entity id
        /// </summary>
        public int EntityId { get; set; }

        /// <summary>
        /// Gets or sets the entity name 
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AutomaticRelatedProducts.RelatedProductItem.Fields.EntityName")]
        public string EntityName { get; set; }

        /// <summary>
        /// Gets or sets the entity url 
        /// </summary>
        public string EntityUrl { get; set; }

        /// <summary>
        /// Gets or sets the item product id
        /// </summary>
        public int ProductId { get; set; }

        /// <summary>
        /// Gets or sets the product name 
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AutomaticRelatedProducts.RelatedProductItem.Fields.ProductName")]
        public string ProductName { get; set; }

        /// <summary>
        /// Gets or sets the display order 
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AutomaticRelatedProducts.RelatedProductItem.Fields.DisplayOrder")]
        public int DisplayOrder { get; set; }

        /// <summary>
        /// Gets or sets the record is published
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AutomaticRelatedProducts.RelatedProductItem.Fields.Published")]
        public bool Published { get; set; }
        
        #endregion
    }
}
