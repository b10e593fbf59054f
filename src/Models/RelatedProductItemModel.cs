/*
 * View models for related-product rows and for the product search form used to add them.
 * RelatedProductItemModel ties an owning entity, named by group and id, to one product, with a
 * display order and a published flag. The nested AddProductModel holds search filters, dropdown
 * option lists and the chosen product ids. The tab-strip handler renders
 * AutomaticRelatedProducts.cshtml with a freshly constructed AddProductModel, so its lists start
 * empty and its ints start at 0.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Models
{
    /// <summary>
    /// The Id property comes from BaseNopEntityModel.
    /// </summary>
    public record RelatedProductItemModel : BaseNopEntityModel
    {
        /// <summary>
        /// EntityGroupId and EntityId together identify the owning entity, using the same two
        /// fields as the string built in the tab-strip handler.
        /// </summary>
        public int EntityGroupId { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AutomaticRelatedProducts.RelatedProductItem.Fields.EntityGroup")]
        public String EntityGroup { get; set; }
        public int EntityId { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AutomaticRelatedProducts.RelatedProductItem.Fields.EntityName")]
        public string EntityName { get; set; }
        /// <summary>
        /// EntityUrl, like EntityGroupId, EntityId and ProductId, has no display-name attribute.
        /// </summary>
        public string EntityUrl { get; set; }
        /// <summary>
        /// ProductId names the related product, while EntityId names the page it is attached to.
        /// </summary>
        public int ProductId { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AutomaticRelatedProducts.RelatedProductItem.Fields.ProductName")]
        public string ProductName { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AutomaticRelatedProducts.RelatedProductItem.Fields.DisplayOrder")]
        public int DisplayOrder { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AutomaticRelatedProducts.RelatedProductItem.Fields.Published")]
        public Boolean Published { get; set; }

        public record AddProductModel : BaseNopModel
        {
            /// <summary>
            /// The constructor creates all five option lists so views can enumerate them without a
            /// null check.
            /// </summary>
            public AddProductModel()
            {
                AvailableCategories = new List<SelectListItem>();
                AvailableManufacturers = new List<SelectListItem>();
                AvailableStores = new List<SelectListItem>();
                AvailableVendors = new List<SelectListItem>();
                AvailableProductTypes = new List<SelectListItem>();
            }

            /// <summary>
            /// The search labels reuse the core product-list resource keys rather than
            /// plugin-specific ones.
            /// </summary>
            [NopResourceDisplayName("Admin.Catalog.Products.List.SearchProductName")]
            public string SearchProductName { get; set; }
            [NopResourceDisplayName("Admin.Catalog.Products.List.SearchCategory")]
            public int SearchCategoryId { get; set; }
            [NopResourceDisplayName("Admin.Catalog.Products.List.SearchManufacturer")]
            public int SearchManufacturerId { get; set; }
            [NopResourceDisplayName("Admin.Catalog.Products.List.SearchStore")]
            public int SearchStoreId { get; set; }
            [NopResourceDisplayName("Admin.Catalog.Products.List.SearchVendor")]
            public int SearchVendorId { get; set; }
            [NopResourceDisplayName("Admin.Catalog.Products.List.SearchProductType")]
            public int SearchProductTypeId { get; set; }

            public IList<SelectListItem> AvailableCategories { get; set; }
            public IList<SelectListItem> AvailableManufacturers { get; set; }
            public IList<SelectListItem> AvailableStores { get; set; }
            public IList<SelectListItem> AvailableVendors { get; set; }
            public IList<SelectListItem> AvailableProductTypes { get; set; }

            /// <summary>
            /// These identify the entity the selected products are to be attached to, and they
            /// default to 0 when built with new.
            /// </summary>
            public int EntityGroupId { get; set; }
            public int EntityId { get; set; }
            /// <summary>
            /// Unlike the option lists, this array is not initialized, so it stays null until
            /// something assigns it.
            /// </summary>
            public int[] SelectedProductIds { get; set; }

        }
    }
}
