/*
 * Drives the plug-in's admin tab over HTTP against the shared host. Edit pages must embed a grid
 * for their entity, the add-products popup must filter the catalogue, and saving from the popup
 * must create relations that show from both sides. The grid helper posts form fields plus fixed
 * paging to an admin action and reads the data array of the JSON reply. The save test first clears
 * every related item through the fixture, because all classes in the host collection share one
 * database.
 */
using System.Text.Json;
using Xunit;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Tests;

/// <summary>The tab on the admin edit pages and the add-products popup.</summary>
[Collection("host")]
public class AdminTabTests
{
    private const string Admin = "/Admin/RelatedProductsAdmin/";
    private readonly HostFixture _host;

    public AdminTabTests(HostFixture host) => _host = host;

    /// <summary>
    /// Appends start=0 and length=15 to every post, so each grid action is asked for its first
    /// fifteen rows.
    /// </summary>
    private async Task<List<JsonElement>> GridAsync(string action, params (string, string)[] fields)
    {
        var response = await _host.Client().PostAsync(Admin + action, HostFixture.Form(fields.Append(("start", "0")).Append(("length", "15")).ToArray()));
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("data").EnumerateArray().ToList();
    }

    /// <summary>
    /// Product pages load the product-side list action. Blog, news and topic pages open the popup
    /// with entity group 1, 2 or 3. Their grid id joins group and entity id, so group 3 with topic
    /// 1 gives related-products-3-1.
    /// </summary>
    [Theory]
    [InlineData("/Admin/Product/Edit/1", "related-products-product-1", "AdminTabStripContentProductList")]
    [InlineData("/Admin/Blog/BlogPostEdit/1", "related-products-1-1", "ProductAddPopup?entityGroupId=1&entityId=1")]
    [InlineData("/Admin/News/NewsItemEdit/2", "related-products-2-2", "ProductAddPopup?entityGroupId=2&entityId=2")]
    [InlineData("/Admin/Topic/Edit/1", "related-products-3-1", "ProductAddPopup?entityGroupId=3&entityId=1")]
    public async Task EditPagesShowTheTabButNotToAVendor(string page, string gridId, string action)
    {
        var html = await _host.Client().GetStringAsync(page);
        Assert.Contains($"<table id=\"{gridId}\">", html);
        Assert.Contains(Admin + action, html);
        // The same page, requested with the X-Customer header set to the vendor account, must
        // carry no tab markup.
        Assert.DoesNotContain("related-products-tab", await _host.Client("vendor@yourstore.com").GetStringAsync(page));
    }

    [Fact]
    public async Task PopupSearchesProductsByNameCategoryAndType()
    {
        var popup = await _host.Client().GetStringAsync(Admin + "ProductAddPopup?entityGroupId=1&entityId=1");
        Assert.Contains("<option value=\"2\">Books</option>", popup);
        Assert.Equal(new[] { 1, 7 }, (await GridAsync("ProductAddPopupList", ("SearchProductName", "apple"))).Select(p => p.GetProperty("id").GetInt32()));
        Assert.Equal(new[] { 4, 5, 6 }, (await GridAsync("ProductAddPopupList", ("SearchCategoryId", "2"))).Select(p => p.GetProperty("id").GetInt32()));
        Assert.Equal("Apple iCam", Assert.Single(await GridAsync("ProductAddPopupList", ("SearchProductTypeId", "10"))).GetProperty("name").GetString());
    }

    [Fact]
    public async Task SavingProductsRelatesThemOnceAndBothTabGridsShowThem()
    {
        await _host.ResetItemsAsync();
        async Task<string> SaveAsync(params string[] productIds) => await (await _host.Client().PostAsync(Admin + "ProductAddPopup",
            HostFixture.Form(productIds.Select(id => ("SelectedProductIds", id)).Concat(new[] { ("EntityGroupId", "1"), ("EntityId", "1"), ("save", "") }).ToArray())))
            .Content.ReadAsStringAsync();

        Assert.Contains("products-saved", await SaveAsync("1", "2"));
        // Saving product 1 again for the same blog post must not add a second row, so the tab grid
        // still lists exactly two products.
        await SaveAsync("1");
        var blogTab = await GridAsync("AdminTabStripContentList", ("EntityGroupId", "1"), ("EntityId", "1"));
        Assert.Equal(new[] { "Apple MacBook Pro", "HP Spectre XT Pro" }, blogTab.Select(i => i.GetProperty("productName").GetString()));

        // The product-side grid for product 2 must list only the blog post that was just related
        // to it.
        var productTab = await GridAsync("AdminTabStripContentProductList", ("ProductId", "2"));
        Assert.Equal("How a blog can help your growing business", Assert.Single(productTab).GetProperty("entityName").GetString());
    }
}
