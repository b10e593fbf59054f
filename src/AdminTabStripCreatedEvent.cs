/*
 * Adds related-product blocks to the admin edit pages for products, blog posts, news items and
 * topics when the nopCommerce AdminTabStripCreated event fires. The handler first filters on the
 * tab strip name and checks that the plugin is installed. It then reads the edited entity's id
 * from the page's view model and builds a JSON-shaped string holding the entity group and that id.
 * If AuthenticationCore.IsAdmin passes, it appends four blocks to BlocksToRender in order: two
 * partial views, a div with an inline script call, and a label.
 */
using System;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Logger;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Models;
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Infrastructure;
using Nop.Services.Events;
using Nop.Services.Plugins;
using Nop.Web.Areas.Admin.Models.Blogs;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Areas.Admin.Models.News;
using Nop.Web.Areas.Admin.Models.Topics;
using Nop.Web.Framework.Events;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts
{
    /// <summary>
    /// Event consumer whose only work is appending markup to the event's BlocksToRender; it returns
    /// without adding anything whenever a guard fails.
    /// </summary>
    public class AdminTabStripCreatedEvent : IConsumer<AdminTabStripCreated>
    {
        public void HandleEvent(AdminTabStripCreated eventMessage)
        {
            if (eventMessage != null)
            {
                var helper = eventMessage.Helper;
                if (helper != null)
                {
                    // A missing strip name ends handling here, before any comparison, so Equals
                    // below is never called on null.
                    if (string.IsNullOrWhiteSpace(eventMessage.TabStripName))
                    {
                        return;
                    }

                    // string.Equals(string) is ordinal and case-sensitive, so only these four
                    // exact lowercase names pass.
                    if (!eventMessage.TabStripName.Equals("product-edit") &&
                        !eventMessage.TabStripName.Equals("blogpost-edit") &&
                        !eventMessage.TabStripName.Equals("newsitem-edit") &&
                        !eventMessage.TabStripName.Equals("topic-edit"))
                    {
                        return;
                    }

                    var tabStripName = eventMessage.TabStripName;

                    // Services are resolved from EngineContext rather than injected. A descriptor
                    // that is missing or not installed stops the handler with no blocks added.
                    var pluginFinder = EngineContext.Current.Resolve<IPluginFinder>();
                    var plugin = pluginFinder.GetPluginDescriptorBySystemName(PluginLog.SystemName);

                    if (plugin == null || !plugin.Installed)
                    {
                        return;
                    }

                    var entityId = "";

                    var localizationService = EngineContext.Current.Resolve<Nop.Services.Localization.ILocalizationService>();
                    var tabName = "";

                    // Each branch casts the view model. If the model is not the expected type,
                    // entityId stays empty and the check further down returns. For example,
                    // product Id 42 in group value G yields {"EntityGroupId":G,"EntityId":42}.
                    if (tabStripName.Equals("product-edit"))
                    {
                        var product = eventMessage.Helper.ViewData.Model as ProductModel;
                        if (product != null)
                        {
                            tabName = localizationService.GetResource("Product");
                            // The doubled braces are literal braces escaped for string.Format,
                            // while {0} and {1} are placeholders.
                            entityId = string.Format("{{\"EntityGroupId\":{0},\"EntityId\":{1}}}", (int)Domain.EntityGroupEnum.Product, product.Id);
                        }
                    }

                    if (tabStripName.Equals("blogpost-edit"))
                    {
                        var blogPost = eventMessage.Helper.ViewData.Model as BlogPostModel;
                        if (blogPost != null)
                        {
                            tabName = localizationService.GetResource("BlogPost");
                            entityId = string.Format("{{\"EntityGroupId\":{0},\"EntityId\":{1}}}", (int)Domain.EntityGroupEnum.Blog, blogPost.Id);
                        }
                    }

                    if (tabStripName.Equals("newsitem-edit"))
                    {
                        var newsItem = eventMessage.Helper.ViewData.Model as NewsItemModel;
                        if (newsItem != null)
                        {
                            tabName = localizationService.GetResource("BlogPost");
                            entityId = string.Format("{{\"EntityGroupId\":{0},\"EntityId\":{1}}}", (int)Domain.EntityGroupEnum.News, newsItem.Id);
                        }
                    }

                    if (tabStripName.Equals("topic-edit"))
                    {
                        var topic = eventMessage.Helper.ViewData.Model as TopicModel;
                        if (topic != null)
                        {
                            tabName = localizationService.GetResource("BlogPost");
                            entityId = string.Format("{{\"EntityGroupId\":{0},\"EntityId\":{1}}}", (int)Domain.EntityGroupEnum.Topic, topic.Id);
                        }
                    }

                    // An empty entityId also covers a matching strip name whose model did not
                    // cast.
                    if (string.IsNullOrWhiteSpace(entityId))
                    {
                        return;
                    }

                    // The same text is the div content, the script's first argument and the label
                    // text.
                    var tabText = "AutomaticRelatedProducts";
                    // The call wraps each argument in single quotes. entityId contains only double
                    // quotes, so it fits inside them.
                    var jsLink = string.Format("<script type=\"text/javascript\">Loadrelatedproducts('{0}', '{1}', '{2}');</script>", tabText, entityId, tabName);
                    var htmlBlock = string.Format("<div class=\"card-body\" id=\"relatedpoo\">{0}</div>", tabText);

                    // The strings are built before this check, but nothing reaches the page for a
                    // user who fails it.
                    if (!AuthenticationCore.IsAdmin())
                    {
                        return;
                    }

                    // Both partial views receive fresh, empty models. The div is placed before the
                    // script in the same HtmlString.
                    eventMessage.BlocksToRender.Add(helper.Partial("~/Plugins/MelveVo.AutomaticRelatedProducts/Areas/Admin/Views/RelatedProduct/AutomaticRelatedProducts.cshtml", new RelatedProductItemModel.AddProductModel()));
                    eventMessage.BlocksToRender.Add(helper.Partial("~/Plugins/MelveVo.AutomaticRelatedProducts/Areas/Admin/Views/RelatedProduct/Configure.cshtml", new RelatedProductListModel()));
                    eventMessage.BlocksToRender.Add(new HtmlString(htmlBlock + jsLink));
                    eventMessage.BlocksToRender.Add(helper.Label(tabText));
                }
            }
        }
    }
}
