using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Models.Admin
{
    /// <summary>
    /// Represents a item search model
    /// </summary>
    public partial record RelatedProductSearchModel : BaseSearchModel
    {
        #region Ctor

        public RelatedProductSearchModel()
        {
            AvailableEntityGroups = new List<SelectListItem>();
        }

        #endregion
        
        #region Properties

        /// <summary>
        /// Gets or sets the entity group
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AutomaticRelatedProducts.List.EntityGroup")]
        public int SearchEntityGroupId { get; set; }

        /// <summary>
        /// Gets or sets the available entity groups id
        /// </summary>
        public IList<SelectListItem> AvailableEntityGroups { get; set; }
        
        #endregion
    }
}
