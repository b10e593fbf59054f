/*
 * Search and paging criteria for one product tab's content, adding entity, product and tab
 * identifiers plus form and URL strings.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Models.Admin;
public record TabContentSearchModel : BaseSearchModel
{
    #region Properties

    public int EntityGroupId { get; set; }

    public int EntityId { get; set; }

    public int ProductId { get; set; }

    public string FormId { get; set; }

    public string NameTab { get; set; }   
    
    public string UrlHelper { get; set; }

    #endregion
}
