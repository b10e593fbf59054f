using System.Collections.Generic;
using Nop.Web.Framework.Models;
using Nop.Web.Models.Blogs;
using Nop.Web.Models.Catalog;
using Nop.Web.Models.News;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Models
{
    /// <summary>
    /// Represents a news, blog item list model
    /// </summary>
    public partial record NewsBlogItemListModel : BaseSearchModel
    {
        #region Ctor

        public NewsBlogItemListModel()
        {
            NewsItems = new List<NewsItemModel>();
            BlogPosts = new List<BlogPostModel>();
            Products = new List<ProductOverviewModel>();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the working language ID
        /// </summary>
        public int WorkingLanguageId { get; set; }

        /// <summary>
        /// Gets or sets the available news items
        /// </summary>
        public IList<NewsItemModel> NewsItems { get; set; }

        /// <summary>
        /// Gets or sets the available blog posts
        /// </summary>
        public IList<BlogPostModel> BlogPosts { get; set; }

        /// <summary>
        /// Gets or sets the available products
        /// </summary>
        public IList<ProductOverviewModel> Products { get; set; }

        #endregion
    }
}
