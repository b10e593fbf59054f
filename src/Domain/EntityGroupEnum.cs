/*
 * Kinds of entities related products attach to, cast to int for EntityGroupId.
 */
namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Domain;

public enum EntityGroupEnum
{
    Blog = 1,
    News = 2,
    Topic = 3,
    Knowledgebase = 5,
    Product = 6,
    ProductCategory = 7,
    Manufacturer = 8,
    Vendor = 9
}
