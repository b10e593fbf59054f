/*
 * Tests the admin list of related product items over HTTP: the group filter, row contents,
 * display-order update, delete and access denial. Each test replaces all items through the fixture
 * before it posts. It then checks the JSON grid reply, or reads the items back through the related
 * products service inside a service scope. Ids that do not exist are posted to check that update
 * and delete leave stored data as it was.
 */
using System.Text.Json;
using MelveVo.Plugin.Misc.AutomaticRelatedProducts.Domain;
using Microsoft.Extensions.DependencyInjection;
using Nop.Services.Logging;
using Xunit;

namespace MelveVo.Plugin.Misc.AutomaticRelatedProducts.Tests;

/// <summary>The related products list, its filter, display order and delete.</summary>
[Collection("host")]
public class ListTests
{
    private const string Admin = "/Admin/RelatedProductsAdmin/";
    private readonly HostFixture _host;

    public ListTests(HostFixture host) => _host = host;

    /// <summary>
    /// Group id 0 asks for every group. A client can be passed in so the same request can be made
    /// as a customer without permissions.
    /// </summary>
    private async Task<JsonElement> ListAsync(int entityGroupId, HttpClient client = null)
    {
        var response = await (client ?? _host.Client()).PostAsync(Admin + "List", HostFixture.Form(("SearchEntityGroupId", entityGroupId.ToString()), ("start", "0"), ("length", "15")));
        return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
    }

    private Task<List<RelatedProductItem>> ItemsAsync() => _host.InScopeAsync(async s =>
        (await s.GetRequiredService<Services.IRelatedProductsService>().GetRelatedProductItemsAsync()).ToList());

    [Fact]
    public async Task ListShowsEveryItemOrTheFilteredGroup()
    {
        // The topic row points at product 999, which the host catalogue lacks. Its row must
        // therefore show the id with a deleted marker and an unpublished flag.
        await _host.ResetItemsAsync((EntityGroupEnum.Blog, 1, 1, 0), (EntityGroupEnum.News, 2, 2, 0), (EntityGroupEnum.Topic, 1, 999, 0));
        Assert.Contains("<option value=\"2\">News item</option>", await _host.Client().GetStringAsync(Admin + "List"));

        var all = await ListAsync(0);
        Assert.Equal(3, all.GetProperty("recordsTotal").GetInt32());
        var rows = all.GetProperty("data").EnumerateArray().ToList();
        // The assertions expect rows in insertion order: blog, news, topic.
        Assert.Equal(("Blog post", "How a blog can help your growing business", "/blogpost/1", "Apple MacBook Pro"),
            (rows[0].GetProperty("entityGroup").GetString(), rows[0].GetProperty("entityName").GetString(), rows[0].GetProperty("entityUrl").GetString(), rows[0].GetProperty("productName").GetString()));
        Assert.Equal(("News item", "New online store is open", "/newsitem/2"),
            (rows[1].GetProperty("entityGroup").GetString(), rows[1].GetProperty("entityName").GetString(), rows[1].GetProperty("entityUrl").GetString()));
        Assert.Equal(("About us", "[999] Deleted", false),
            (rows[2].GetProperty("entityName").GetString(), rows[2].GetProperty("productName").GetString(), rows[2].GetProperty("published").GetBoolean()));

        var news = await ListAsync((int)EntityGroupEnum.News);
        Assert.Equal("New online store is open", Assert.Single(news.GetProperty("data").EnumerateArray()).GetProperty("entityName").GetString());
    }

    [Fact]
    public async Task UpdateChangesDisplayOrderAndUnknownIdChangesNothing()
    {
        var item = (await _host.ResetItemsAsync((EntityGroupEnum.Blog, 1, 1, 0)))[0];
        var client = _host.Client();
        var response = await client.PostAsync(Admin + "RelatedProductUpdate", HostFixture.Form(("Id", item.Id.ToString()), ("DisplayOrder", "7")));
        Assert.True(response.IsSuccessStatusCode);
        Assert.Equal(7, (await ItemsAsync()).Single().DisplayOrder);
        // The update must also record an activity keyed to the item's id, read from the static
        // list kept by the host's activity service.
        Assert.Contains(CustomerActivityService.Activities, a => a.SystemKeyword == "EditRelatedProductItem" && a.EntityId == item.Id);
        // The success message appears on the next load of the list page, not in the update's own
        // reply.
        Assert.Contains("The related product item has been updated.", await client.GetStringAsync(Admin + "List"));

        // An id 100 above the only item does not exist. The reply must fail with the no-item
        // message, and the stored display order must stay 7.
        response = await client.PostAsync(Admin + "RelatedProductUpdate", HostFixture.Form(("Id", (item.Id + 100).ToString()), ("DisplayOrder", "9")));
        Assert.False(response.IsSuccessStatusCode);
        Assert.Contains(AutomaticRelatedProductsDefaults.AdminMessages.NoItemFound, await response.Content.ReadAsStringAsync());
        Assert.Equal(7, (await ItemsAsync()).Single().DisplayOrder);
    }

    [Fact]
    public async Task DeleteRemovesTheItemAndUnknownIdChangesNothing()
    {
        var items = await _host.ResetItemsAsync((EntityGroupEnum.Blog, 1, 1, 0), (EntityGroupEnum.Blog, 1, 2, 0));
        var client = _host.Client();
        // Deleting a missing id must leave both items. Deleting the first one must then leave only
        // the second.
        await client.PostAsync(Admin + "RelatedProductDelete", HostFixture.Form(("id", (items[1].Id + 100).ToString())));
        Assert.Equal(2, (await ItemsAsync()).Count);
        await client.PostAsync(Admin + "RelatedProductDelete", HostFixture.Form(("id", items[0].Id.ToString())));
        Assert.Equal(items[1].Id, (await ItemsAsync()).Single().Id);
    }

    [Fact]
    public async Task CustomerWithoutPermissionsIsDenied()
    {
        var client = _host.Client("customer@yourstore.com");
        Assert.Equal(System.Net.HttpStatusCode.Forbidden, (await client.GetAsync(Admin + "List")).StatusCode);
        // The page itself answers 403, while the JSON list action answers the same customer with
        // an error property.
        Assert.True((await ListAsync(0, client)).TryGetProperty("error", out _));
    }
}
