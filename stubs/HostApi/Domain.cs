// Stand-in of the host platform (Nop.Core.Domain): the entities that the plug-in and the stand-in's pages use.
using Nop.Core.Configuration;

namespace Nop.Core.Domain
{
    /// <summary>An entity shown only in the stores that it names (all stores when it names none).</summary>
    public interface IStoreMappingSupported
    {
        /// <summary>
        /// In nopCommerce this interface has a LimitedToStores flag, and the store ids sit in
        /// separate store-mapping records. Here the entity holds the ids itself.
        /// </summary>
        List<int> StoreIds { get; }
    }
}

namespace Nop.Core.Domain.Stores
{
    public class Store : BaseEntity
    {
        public string Name { get; set; }
        public string Url { get; set; }
        public string Theme { get; set; }
    }
}

namespace Nop.Core.Domain.Localization
{
    public class Language : BaseEntity
    {
        public string Name { get; set; }
        public string LanguageCulture { get; set; }
    }

    public class LocaleStringResource : BaseEntity
    {
        public int LanguageId { get; set; }
        public string ResourceName { get; set; }
        public string ResourceValue { get; set; }
    }
}

namespace Nop.Core.Domain.Configuration
{
    public class Setting : BaseEntity
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public int StoreId { get; set; }
    }
}

namespace Nop.Core.Domain.Catalog
{
    public enum ProductType
    {
        SimpleProduct = 5,
        GroupedProduct = 10
    }

    public class Product : BaseEntity, IStoreMappingSupported
    {
        public string Name { get; set; }
        public bool Published { get; set; }
        public bool Deleted { get; set; }
        public ProductType ProductType { get; set; } = ProductType.SimpleProduct;
        public int VendorId { get; set; }
        public List<int> CategoryIds { get; set; } = new();
        public List<int> ManufacturerIds { get; set; } = new();
        public List<int> StoreIds { get; set; } = new();
        /// <summary>Customer roles that may see the product (all when it names none).</summary>
        public List<int> RoleIds { get; set; } = new();
    }

    public class Category : BaseEntity
    {
        public string Name { get; set; }
    }

    public class Manufacturer : BaseEntity
    {
        public string Name { get; set; }
    }
}

namespace Nop.Core.Domain.Vendors
{
    public class Vendor : BaseEntity
    {
        public string Name { get; set; }
    }
}

namespace Nop.Core.Domain.Blogs
{
    public class BlogPost : BaseEntity, IStoreMappingSupported
    {
        public string Title { get; set; }
        public string Body { get; set; }
        public int LanguageId { get; set; }
        public DateTime? StartDateUtc { get; set; }
        public DateTime? EndDateUtc { get; set; }
        public List<int> StoreIds { get; set; } = new();
    }
}

namespace Nop.Core.Domain.News
{
    public class NewsItem : BaseEntity, IStoreMappingSupported
    {
        public string Title { get; set; }
        public string Short { get; set; }
        public int LanguageId { get; set; }
        public bool Published { get; set; }
        public DateTime? StartDateUtc { get; set; }
        public DateTime? EndDateUtc { get; set; }
        public List<int> StoreIds { get; set; } = new();
    }
}

namespace Nop.Core.Domain.Topics
{
    public class Topic : BaseEntity
    {
        public string Title { get; set; }
        public string SystemName { get; set; }
    }
}

namespace Nop.Core.Domain.Customers
{
    public class Customer : BaseEntity
    {
        public string Email { get; set; }
        public int VendorId { get; set; }
        public List<int> RoleIds { get; set; } = new();
    }

    public class CustomerRole : BaseEntity
    {
        public string Name { get; set; }
        /// <summary>System names of the permissions that the role grants.</summary>
        public List<string> Permissions { get; set; } = new();
    }
}

namespace Nop.Core.Domain.Cms
{
    public class WidgetSettings : ISettings
    {
        public List<string> ActiveWidgetSystemNames { get; set; } = new();
    }
}
