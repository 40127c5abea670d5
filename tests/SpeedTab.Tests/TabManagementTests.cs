/*
 * Covers the admin tab pages over HTTP: validation, create and edit with locales, ACL and store
 * mappings, search, delete, category mappings, and SKU export and import. AdminEntityPageTests
 * covers the tab lists on the product, category and manufacturer edit pages. Tabs are created
 * through the Create page, while entities and mappings are seeded straight into repositories.
 * Results are read back with RowsAsync, which loads a whole table in a fresh scope. Every test
 * builds its own HostFixture, and several rely on entity ids starting at 1 there.
 */
using ClosedXML.Excel;
using MelveVo.Plugin.Misc.SpeedTab.Domain;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Security;
using Nop.Core.Domain.Stores;
using Nop.Data;
using Xunit;

namespace SpeedTab.Tests;

/// <summary>
/// The tab pages of the admin area: list, create, edit, delete, categories, export and import
/// </summary>
public class TabManagementTests
{
    /// <summary>
    /// Posts the pairs as a URL-encoded form. AdminEntityPageTests uses it as well.
    /// </summary>
    internal static Task<HttpResponseMessage> PostAsync(HttpClient client, string url, params (string Key, string Value)[] fields) =>
        client.PostAsync(url, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Key, f.Value))));

    private static Task<List<T>> RowsAsync<T>(HostFixture host) where T : Nop.Core.BaseEntity =>
        host.InScopeAsync(async sp => await sp.GetRequiredService<IRepository<T>>().Table.ToListAsync());

    /// <summary>
    /// Creates the tab through the admin page with the title "&lt;name&gt; title", then finds its
    /// id by name. Single throws if two tabs in the host share that name.
    /// </summary>
    internal static async Task<int> CreateTabAsync(HostFixture host, string name)
    {
        await PostAsync(host.ClientAs("admin"), "/Admin/SimpleTab/Create", ("Name", name), ("Title", name + " title"), ("Published", "true"));
        return (await RowsAsync<SpeedTabItem>(host)).Single(t => t.Name == name).Id;
    }

    [Fact]
    public async Task Empty_name_returns_the_validator_message_and_saves_nothing()
    {
        using var host = new HostFixture();
        var response = await PostAsync(host.ClientAs("admin"), "/Admin/SimpleTab/Create", ("Name", ""), ("Title", "T"));

        // The validator message is rendered back in the response, and no tab row is written.
        Assert.Contains("Name is required.", await response.Content.ReadAsStringAsync());
        Assert.Empty(await RowsAsync<SpeedTabItem>(host));
    }

    [Fact]
    public async Task Create_edit_list_and_delete_a_tab()
    {
        using var host = new HostFixture();
        var admin = host.ClientAs("admin");
        var id = await CreateTabAsync(host, "Warranty");
        await CreateTabAsync(host, "Shipping");

        // Sending a store id and a role id is expected to turn on LimitedToStores and SubjectToAcl
        // and to write the matching StoreMapping and AclRecord rows. The locale for language 1 is
        // saved as a localized Title.
        var response = await PostAsync(admin, $"/Admin/SimpleTab/Edit/{id}", ("Id", id.ToString()), ("Name", "Warranty"), ("Title", "Warranty info"),
            ("Locales[0].LanguageId", "1"), ("Locales[0].Title", "Garantie"), ("SelectedStoreIds", "1"), ("SelectedCustomerRoleIds", "2"));
        Assert.Equal(System.Net.HttpStatusCode.Redirect, response.StatusCode);
        var tab = (await RowsAsync<SpeedTabItem>(host)).Single(t => t.Id == id);
        Assert.True(tab.SubjectToAcl && tab.LimitedToStores);
        Assert.Equal("Warranty info", tab.Title);
        Assert.Contains(await RowsAsync<LocalizedProperty>(host), p => p.EntityId == id && p.LocaleKey == "Title" && p.LocaleValue == "Garantie");
        Assert.Contains(await RowsAsync<AclRecord>(host), r => r.EntityId == id && r.CustomerRoleId == 2);
        Assert.Contains(await RowsAsync<StoreMapping>(host), m => m.EntityId == id && m.StoreId == 1);
        Assert.Contains("value=\"Garantie\"", await admin.GetStringAsync($"/Admin/SimpleTab/Edit/{id}"));

        // The search matches part of the name: "Warr" finds Warranty and leaves out Shipping.
        var list = await (await PostAsync(admin, "/Admin/SimpleTab/List", ("SearchTabName", "Warr"))).Content.ReadAsStringAsync();
        Assert.Contains("Warranty", list);
        Assert.DoesNotContain("Shipping", list);

        await PostAsync(admin, $"/Admin/SimpleTab/Delete/{id}");
        Assert.DoesNotContain(await RowsAsync<SpeedTabItem>(host), t => t.Id == id);
    }

    [Fact]
    public async Task Adding_a_category_sets_HasCategories_and_removing_the_last_clears_it()
    {
        using var host = new HostFixture();
        var admin = host.ClientAs("admin");
        var id = await CreateTabAsync(host, "Care");
        await host.InScopeAsync(sp => sp.GetRequiredService<IRepository<Category>>().InsertAsync(new Category { Name = "Phones", Published = true }));

        // The same category is added twice, yet only one mapping row results, so the duplicate is
        // not stored again.
        for (var i = 0; i < 2; i++)
            await PostAsync(admin, "/Admin/SimpleTab/SpeedTabCategoryAdd", ("AddSpeedTabCategory.SpeedTabItemId", id.ToString()), ("AddSpeedTabCategory.CategoryId", "1"));
        var rows = await RowsAsync<SpeedTabCategory>(host);
        Assert.Single(rows);
        Assert.True((await RowsAsync<SpeedTabItem>(host)).Single().HasCategories);
        Assert.Contains("Phones", await (await PostAsync(admin, "/Admin/SimpleTab/SpeedTabCategoryList", ("SpeedTabItemId", id.ToString()))).Content.ReadAsStringAsync());

        // Deleting the last mapping clears HasCategories again.
        await PostAsync(admin, $"/Admin/SimpleTab/SpeedTabCategoryDelete/{rows[0].Id}");
        Assert.Empty(await RowsAsync<SpeedTabCategory>(host));
        Assert.False((await RowsAsync<SpeedTabItem>(host)).Single().HasCategories);
    }

    private static async Task<string> ImportAsync(HostFixture host, int id, string fileName, string content, bool deleteMissing)
    {
        var admin = host.ClientAs("admin");
        // The file goes in the importFile part under the given name, whose extension decides how
        // it is read. deleteMissing is only sent when true.
        using var form = new MultipartFormDataContent { { new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes(content)), "importFile", fileName } };
        if (deleteMissing)
            form.Add(new StringContent("true"), "deleteMissing");
        var response = await admin.PostAsync($"/Admin/SimpleTab/ImportProducts/{id}", form);
        // The import result travels in the cookie temp data. First throws if no such cookie was
        // set. The Edit page is then requested with that cookie and the customer 1 cookie to read
        // the message.
        var tempData = response.Headers.GetValues("Set-Cookie").First(c => c.StartsWith(".AspNetCore.Mvc.CookieTempDataProvider")).Split(';')[0];
        var page = new HttpRequestMessage(HttpMethod.Get, $"/Admin/SimpleTab/Edit/{id}");
        page.Headers.Add("Cookie", $"Nop.StandIn.Customer=1; {tempData}");
        return await (await host.CreateClient().SendAsync(page)).Content.ReadAsStringAsync();
    }

    [Fact]
    public async Task Export_and_import_of_a_tabs_products()
    {
        using var host = new HostFixture();
        var admin = host.ClientAs("admin");
        var id = await CreateTabAsync(host, "Care");
        await host.InScopeAsync(async sp =>
        {
            var products = sp.GetRequiredService<IRepository<Product>>();
            await products.InsertAsync(new Product { Name = "Phone", Sku = "PH-1", Published = true });
            await products.InsertAsync(new Product { Name = "Case", Sku = "CA,2", Published = true });
            await products.InsertAsync(new Product { Name = "Old", Sku = "OLD-3", Published = true });
            // Only Old, product id 3, starts attached, so both exports must list OLD-3.
            await sp.GetRequiredService<IRepository<SpeedTabProduct>>().InsertAsync(new SpeedTabProduct { SpeedTabItemId = id, ProductId = 3 });
        });

        Assert.Contains("OLD-3", await admin.GetStringAsync($"/Admin/SimpleTab/ExportCsv/{id}"));
        // Row 1 of the sheet holds the header, so the first SKU is in row 2, column 1.
        using (var workbook = new XLWorkbook(new MemoryStream(await admin.GetByteArrayAsync($"/Admin/SimpleTab/ExportXlsx/{id}"))))
            Assert.Equal("OLD-3", workbook.Worksheet(1).Cell(2, 1).GetString());

        // The SKU header line is not counted, and "CA,2" is quoted because it holds a comma.
        // Worked case: PH-1 and CA,2 are added and NOPE is not found. That gives 3 SKUs processed,
        // 2 added, and 3 rows together with Old.
        var page = await ImportAsync(host, id, "skus.csv", "SKU\r\nPH-1\r\nNOPE\r\n\"CA,2\"\r\n", deleteMissing: false);
        Assert.Contains("3 SKUs processed: 2 products added, 0 already attached, 0 deleted. SKUs not found: NOPE", page);
        Assert.Equal(3, (await RowsAsync<SpeedTabProduct>(host)).Count);

        // With deleteMissing, only PH-1 is listed. It is already attached, while Case and Old are
        // removed, leaving product 1 alone.
        page = await ImportAsync(host, id, "skus.csv", "SKU\r\nPH-1\r\n", deleteMissing: true);
        Assert.Contains("1 SKUs processed: 0 products added, 1 already attached, 2 deleted.", page);
        Assert.Equal(1, Assert.Single(await RowsAsync<SpeedTabProduct>(host)).ProductId);

        // A .pdf file name is refused by its extension, whatever the content.
        page = await ImportAsync(host, id, "skus.pdf", "PH-1", deleteMissing: false);
        Assert.Contains("error: Unsupported file type. Use a .csv or .xlsx file.", page);
    }
}

/// <summary>
/// The admin product, category and manufacturer edit pages: the tabs attached to them
/// </summary>
public class AdminEntityPageTests
{
    [Fact]
    public async Task A_products_page_shows_its_tab_and_not_another()
    {
        using var host = new HostFixture();
        var admin = host.ClientAs("admin");
        var id = await TabManagementTests.CreateTabAsync(host, "Warranty");
        await TabManagementTests.CreateTabAsync(host, "Shipping");
        await host.InScopeAsync(async sp =>
        {
            await sp.GetRequiredService<IRepository<Product>>().InsertAsync(new Product { Name = "Phone", Sku = "PH-1", Published = true });
            // Only Warranty is attached to product 1. Shipping exists but is not attached.
            await sp.GetRequiredService<IRepository<SpeedTabProduct>>().InsertAsync(new SpeedTabProduct { SpeedTabItemId = id, ProductId = 1 });
        });

        var page = await admin.GetStringAsync("/Admin/Product/Edit/1");
        // The edit page only references the list URL. The list itself is fetched separately with
        // the entity group and id.
        Assert.Contains("/Admin/SimpleTab/TabContentList", page);
        var list = await (await TabManagementTests.PostAsync(admin, "/Admin/SimpleTab/TabContentList", ("EntityGroup", "Products"), ("EntityId", "1"))).Content.ReadAsStringAsync();
        Assert.Contains("Warranty", list);
        Assert.DoesNotContain("Shipping", list);
    }

    [Fact]
    public async Task Attaching_a_tab_from_a_categorys_page_lists_it_and_sets_HasCategories()
    {
        using var host = new HostFixture();
        var admin = host.ClientAs("admin");
        var id = await TabManagementTests.CreateTabAsync(host, "Care");
        await host.InScopeAsync(sp => sp.GetRequiredService<IRepository<Category>>().InsertAsync(new Category { Name = "Phones", Published = true }));

        // The & in the popup link is HTML-encoded as &amp; in the page.
        Assert.Contains("AddSpeedTabPopup?EntityGroup=Categories&amp;EntityId=1", await admin.GetStringAsync("/Admin/Category/Edit/1"));
        // The same tab is posted twice. The checks below expect one mapping row and HasCategories
        // set on the tab.
        for (var i = 0; i < 2; i++)
            await TabManagementTests.PostAsync(admin, "/Admin/SimpleTab/AddSpeedTabPopup", ("EntityGroup", "Categories"), ("EntityId", "1"), ("SelectedSpeedTabIds", id.ToString()));

        var list = await (await TabManagementTests.PostAsync(admin, "/Admin/SimpleTab/TabContentList", ("EntityGroup", "Categories"), ("EntityId", "1"))).Content.ReadAsStringAsync();
        Assert.Contains("Care", list);
        await host.InScopeAsync(async sp =>
        {
            Assert.True((await sp.GetRequiredService<IRepository<SpeedTabItem>>().GetByIdAsync(id)).HasCategories);
            Assert.Single(await sp.GetRequiredService<IRepository<SpeedTabCategory>>().Table.ToListAsync());
        });
    }

    [Fact]
    public async Task A_customer_without_the_permission_sees_nothing()
    {
        using var host = new HostFixture();
        await host.InScopeAsync(sp => sp.GetRequiredService<IRepository<Manufacturer>>().InsertAsync(new Manufacturer { Name = "Acme", Published = true }));

        // A guest can still open the edit page and see the manufacturer, but without the plug-in's
        // tab section, which the admin's page has.
        var page = await host.ClientAs("guest").GetStringAsync("/Admin/Manufacturer/Edit/1");
        Assert.Contains("Acme", page);
        Assert.DoesNotContain("SimpleTab", page);
        Assert.Contains("SimpleTab", await host.ClientAs("admin").GetStringAsync("/Admin/Manufacturer/Edit/1"));
    }
}
