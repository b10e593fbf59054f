using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Models.Admin
{
    /// <summary>
    /// Represents a item list model
    /// </summary>
    public partial record RelatedProductListModel : BasePagedListModel<RelatedProductItemModel>
    {
        #region Properties
            
        #endregion
    }
}
