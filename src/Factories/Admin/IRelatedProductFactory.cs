/*
 * Prepares the admin search and list models for related products.
 * PrepareTabContentSearchModelAsync supplies the base model that the admin view component
 * completes for each widget zone, and the admin panel list takes that tab model as its filter.
 */
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Models.Admin;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Factories.Admin;

public interface IRelatedProductFactory
{
    Task<RelatedProductSearchModel> PrepareRelatedProductSearchModelAsync(RelatedProductSearchModel searchModel);

    Task<RelatedProductListModel> PrepareRelatedProductListModelAsync(RelatedProductSearchModel searchModel);

    Task<RelatedProductListModel> PrepareRelatedProductAdminPanelListModelAsync(TabContentSearchModel searchModel);

    Task<TabContentSearchModel> PrepareTabContentSearchModelAsync(TabContentSearchModel searchModel);
}
