namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Domain;

public enum EntityGroupEnum
{
    Blog = 1,
    News = 2,
    Topic = 3,
    Knowledgebase = 5
}
