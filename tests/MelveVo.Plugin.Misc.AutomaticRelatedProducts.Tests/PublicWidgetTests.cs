/*
 * Checks the storefront widget on product, blog post, category, manufacturer and vendor pages.
 * Each test replaces the related items and saves the configuration through the admin page, so the
 * plug-in is enabled with its zones and limits. It then fetches a public page and looks for the
 * expected links or names. The items use product, blog and news ids from the host's sample data,
 * and some point at entries the page must leave out.
 */
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Domain;
using Xunit;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Tests;

/// <summary>The public widget on product, blog post, category, manufacturer and vendor pages, and its cache.</summary>
[Collection("host")]
public class PublicWidgetTests
{
    private readonly HostFixture _host;

    public PublicWidgetTests(HostFixture host) => _host = host;

    /// <summary>Saves the settings as the store admin does on the configuration page.</summary>
    private async Task ConfigureAsync(bool enabled = true, int productsPerPage = 4)
    {
        // Booleans are sent as strings, as the form posts them. productsPerPage fills
        // BlogPageProductsPerPage, and the catalogue page test also relies on this value as its
        // limit.
        var fields = new Dictionary<string, string>
        {
            ["Enabled"] = enabled.ToString(), ["DisplayProducts"] = "true", ["BlogPageProductsPerPage"] = productsPerPage.ToString(),
            ["DisplayNews"] = "true", ["ProductPageNewsPerPage"] = "4", ["WidgetZoneProductDetailsPageForNews"] = "productdetails_bottom",
            ["DisplayBlogPosts"] = "true", ["ProductPageBlogsPerPage"] = "4", ["WidgetZoneForProductDetailsPageBlogPosts"] = "productdetails_bottom",
            ["save"] = ""
        };
        // Each checked zone goes as a repeated CheckedWidgetZones field. The product details zones
        // for news and blog posts are set by their own fields above.
        var zones = new[] { "blogpost_page_bottom", "categorydetails_bottom", "manufacturerdetails_bottom", "vendordetails_bottom" }.Select(z => KeyValuePair.Create("CheckedWidgetZones", z));
        await _host.Client().PostAsync("/Admin/RelatedProductsSettings/Configure", new FormUrlEncodedContent(fields.Concat(zones)));
    }

    [Fact]
    public async Task ProductPageListsItsAvailableNewsAndBlogPosts()
    {
        // News item 3 and blog post 3 are related too, yet the page must show neither of the
        // titles checked at the end.
        await _host.ResetItemsAsync((EntityGroupEnum.News, 1, 1, 0), (EntityGroupEnum.News, 3, 1, 0), (EntityGroupEnum.Blog, 1, 1, 0), (EntityGroupEnum.Blog, 3, 1, 0));
        await ConfigureAsync();
        var page = await _host.Client().GetStringAsync("/product/1");
        Assert.Contains("<a href=\"/newsitem/1\">About the store</a>", page);
        Assert.Contains("<a href=\"/blogpost/1\">How a blog can help your growing business</a>", page);
        Assert.DoesNotContain("Draft news", page);
        Assert.DoesNotContain("Coming next year", page);
    }

    [Fact]
    public async Task BlogPostPageListsItsAvailableAndAuthorizedProducts()
    {
        // Of the three related products, one is shown to the administrator but hidden from the
        // customer account, and one is never shown.
        await _host.ResetItemsAsync((EntityGroupEnum.Blog, 2, 1, 0), (EntityGroupEnum.Blog, 2, 5, 1), (EntityGroupEnum.Blog, 2, 6, 2));
        await ConfigureAsync();
        var page = await _host.Client().GetStringAsync("/blogpost/2");
        Assert.Contains("<a href=\"/product/1\">Apple MacBook Pro</a>", page);
        Assert.Contains("Pride and Prejudice", page);
        Assert.Contains("separator-grid-line", page);
        Assert.DoesNotContain("First Prize Pies", page);
        Assert.DoesNotContain("Pride and Prejudice", await _host.Client("customer@yourstore.com").GetStringAsync("/blogpost/2"));
    }

    [Fact]
    public async Task BlogPostPageListsProductsInDisplayOrderAndTheLimitKeepsTheFirst()
    {
        // Display orders 9, 0 and -5 must sort ascending: product 3 (-5), product 2 (0), product 1
        // (9). A limit of 3 keeps all of them, and a limit of 2 drops product 1, which comes last.
        await _host.ResetItemsAsync((EntityGroupEnum.Blog, 2, 1, 9), (EntityGroupEnum.Blog, 2, 2, 0), (EntityGroupEnum.Blog, 2, 3, -5));
        // Collects the texts of the product links in page order.
        async Task<string[]> NamesAsync() => System.Text.RegularExpressions.Regex.Matches(await _host.Client().GetStringAsync("/blogpost/2"),
            "<a href=\"/product/\\d+\">([^<]*)</a>").Select(m => m.Groups[1].Value).ToArray();

        await ConfigureAsync(productsPerPage: 3);
        Assert.Equal(new[] { "Lenovo Thinkpad Carbon Laptop", "HP Spectre XT Pro", "Apple MacBook Pro" }, await NamesAsync());
        await ConfigureAsync(productsPerPage: 2);
        Assert.Equal(new[] { "Lenovo Thinkpad Carbon Laptop", "HP Spectre XT Pro" }, await NamesAsync());
    }

    [Fact]
    public async Task CatalogPagesShowTheirProductsAndNoMoreThanThePerPageLimit()
    {
        // Category 1 gets two products so that the later limit of 1 has one to cut.
        await _host.ResetItemsAsync((EntityGroupEnum.ProductCategory, 1, 2, 0), (EntityGroupEnum.ProductCategory, 1, 3, 1),
            (EntityGroupEnum.Manufacturer, 1, 2, 0), (EntityGroupEnum.Vendor, 1, 3, 0));
        await ConfigureAsync();
        var page = await _host.Client().GetStringAsync("/category/1");
        Assert.Contains("HP Spectre XT Pro", page);
        Assert.Contains("Lenovo Thinkpad Carbon Laptop", page);
        Assert.Contains("HP Spectre XT Pro", await _host.Client().GetStringAsync("/manufacturer/1"));
        Assert.Contains("Lenovo Thinkpad Carbon Laptop", await _host.Client().GetStringAsync("/vendor/1"));

        await ConfigureAsync(productsPerPage: 1);
        page = await _host.Client().GetStringAsync("/category/1");
        // With the limit at 1, exactly one product item must remain on the category page.
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(page, "class=\"product-item\""));
    }

    [Fact]
    public async Task PagesShowNothingWhenDisabledOrTheTrialExpired()
    {
        await _host.ResetItemsAsync((EntityGroupEnum.Blog, 1, 1, 0));
        // When the plug-in is disabled, no widget markup may appear on either the blog post page
        // or the product page.
        await ConfigureAsync(enabled: false);
        Assert.DoesNotContain("automatic-related-products", await _host.Client().GetStringAsync("/blogpost/1"));
        Assert.DoesNotContain("automatic-related-products", await _host.Client().GetStringAsync("/product/1"));

        await ConfigureAsync();
        // A trial that started 31 days ago has expired, which also hides the widget. The finally
        // block restores a fresh trial so later tests on the shared host still see the widget.
        await _host.SetTrialStartAsync(DateTime.UtcNow.AddDays(-31));
        try
        {
            Assert.DoesNotContain("automatic-related-products", await _host.Client().GetStringAsync("/blogpost/1"));
        }
        finally
        {
            await _host.SetTrialStartAsync(DateTime.UtcNow);
        }
        Assert.Contains("automatic-related-products", await _host.Client().GetStringAsync("/blogpost/1"));
    }

    [Fact]
    public async Task DeletedItemDisappearsOnTheNextRequest()
    {
        var items = await _host.ResetItemsAsync((EntityGroupEnum.Blog, 1, 2, 0));
        await ConfigureAsync();
        Assert.Contains("HP Spectre XT Pro", await _host.Client().GetStringAsync("/blogpost/1"));
        // The delete is followed directly by a fresh page request, so no cached widget output may
        // still show the deleted item.
        await _host.Client().PostAsync("/Admin/RelatedProductsAdmin/RelatedProductDelete",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["id"] = items[0].Id.ToString() }));
        Assert.DoesNotContain("HP Spectre XT Pro", await _host.Client().GetStringAsync("/blogpost/1"));
    }
}
