using Nop.Core;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Domain;

/// <summary>
/// Represents a product related to an entity (blog post, news item, topic...)
/// </summary>
public class RelatedProductItem : BaseEntity
{
    public int EntityGroupId { get; set; }

    public int EntityId { get; set; }

    public int ProductId { get; set; }

    public int DisplayOrder { get; set; }

    public EntityGroupEnum EntityGroup
    {
        get => (EntityGroupEnum)EntityGroupId;
        set => EntityGroupId = (int)value;
    }
}
