/*
 * Covers a company's price database (groups, items and custom units), the shared units and
 * resource types, document templates with placeholder extraction, and refusals for blank names,
 * missing records and non-members. Every test works on a fresh company, so lists can be asserted
 * as exact contents.
 */
using IxneNia.Models.Datebase;
using IxneNia.Services;

namespace IxneNia.Tests.Server;

[Collection("server")]
public class CatalogTests(ServerFixture f)
{
    [Fact]
    public async Task Price_database_groups_items_and_units_are_kept()
    {
        var (api, co) = await f.NewCompanyAsync();
        var g = await api.CreateDatabaseGroupAsync(co, "Кровля");
        var item = await api.CreateDatabaseItemAsync(co, new DatabaseItemCreate { GroupId = g!.Id, Name = "Монтаж", Unit = "м²", Price = 450, ResourceType = "Работа" });
        // Only Price is sent; the read-back shows group, name and unit kept from creation.
        await api.UpdateDatabaseItemAsync(co, item!.Id, new DatabaseItemUpdate { Price = 500.5m });
        var read = Assert.Single((await api.GetDatabaseItemsAsync(co))!);
        Assert.Equal((g.Id, "Монтаж", "м²", 500.5m), (read.GroupId, read.Name, read.Unit, read.Price));
        Assert.Equal("Кровля", Assert.Single((await api.GetDatabaseGroupsAsync(co))!).Name);

        // The unit is trimmed before storing, and the trimmed value is returned.
        Assert.Equal("м/ч", await api.CreateCompanyUnitAsync(co, " м/ч "));
        await api.CreateCompanyUnitAsync(co, "рейс");
        // "5%20" must be deleted by the same text, leaving "рейс" as the only unit; a percent
        // sequence in a unit name is kept literally.
        await api.CreateCompanyUnitAsync(co, "5%20");
        await api.DeleteCompanyUnitAsync(co, "м/ч");
        await api.DeleteCompanyUnitAsync(co, "5%20");
        Assert.Equal(["рейс"], await api.GetCompanyUnitsAsync(co));

        await api.DeleteDatabaseItemAsync(co, item.Id);
        await api.DeleteDatabaseGroupAsync(co, g.Id);
        Assert.Empty((await api.GetDatabaseItemsAsync(co))!);
        Assert.Empty((await api.GetDatabaseGroupsAsync(co))!);
    }

    [Fact]
    public async Task Shared_units_and_resource_types_come_with_the_company_own()
    {
        var (api, co) = await f.NewCompanyAsync();
        var (other, _) = await f.NewCompanyAsync();
        // The shared units list takes no company and must include the square-metre unit with its
        // full name.
        Assert.Contains((await api.GetUnitsOfMeasureAsync())!, u => u.Symbol == "м²" && u.FullName == "квадратный метр");

        var made = await api.CreateResourceTypeAsync(co, new ResourceType { Name = "Аренда", Color = "#FF0000" });
        Assert.NotNull(made!.Id);
        // The company's resource types include shared ones such as "Материал" plus its own. A type
        // created in one company must not appear for another.
        var mine = (await api.GetResourceTypesAsync(co))!.Select(r => r.Name).ToList();
        Assert.Contains("Материал", mine);
        Assert.Contains("Аренда", mine);
        Assert.DoesNotContain((await other.GetResourceTypesAsync())!, r => r.Name == "Аренда");
    }

    [Fact]
    public async Task Document_template_is_uploaded_with_its_variables_listed_and_deleted()
    {
        var (api, co) = await f.NewCompanyAsync();
        var cat = await api.CreateDocumentTemplateCategoryAsync(co, "Договоры", "Типовые");
        Assert.Equal("Договоры", Assert.Single(await api.GetDocumentTemplateCategoriesAsync(co, "company")).Name);
        Assert.Empty(await api.GetDocumentTemplateCategoriesAsync(co, "global"));

        var path = Path.GetTempFileName();
        // The text mixes double- and single-brace placeholders, a space inside braces, and a
        // repeated name. The expected list is distinct, trimmed and in first-appearance order:
        // client_name, object.address, total.
        await File.WriteAllTextAsync(path, "Договор с {{client_name}} на {object.address}, сумма {{ total }}; {{client_name}}");
        var t = await api.UploadDocumentTemplateAsync(co, "Договор подряда", path, cat!.Id);
        Assert.Equal(["client_name", "object.address", "total"], t!.Variables);
        Assert.Equal(("Договоры", Path.GetFileName(path)), (t.CategoryText, t.FileName));
        // Downloading through DownloadUrl must return the uploaded text.
        using (var s = await api.GetStreamAsync(t.DownloadUrl!))
            Assert.StartsWith("Договор с", await new StreamReader(s!).ReadToEndAsync());

        // A second template is uploaded without a category. The category filter and the search
        // then find only the first template, while the "company" source lists both.
        await api.UploadDocumentTemplateAsync(co, "Акт", path);
        Assert.Equal(t.Id, Assert.Single(await api.GetDocumentTemplatesAsync(co, cat.Id)).Id);
        Assert.Equal(t.Id, Assert.Single(await api.GetDocumentTemplatesAsync(co, search: "подряд")).Id);
        Assert.Equal(2, (await api.GetDocumentTemplatesAsync(co, source: "company")).Count);

        await api.DeleteDocumentTemplateAsync(co, t.Id);
        await api.DeleteDocumentTemplateCategoryAsync(co, cat.Id);
        // After its category is deleted, the remaining template shows the no-category label.
        Assert.Equal("Без категории", Assert.Single(await api.GetDocumentTemplatesAsync(co)).CategoryText);
        Assert.Empty(await api.GetDocumentTemplateCategoriesAsync(co));
    }

    [Fact]
    public async Task Blank_names_missing_records_and_foreign_companies_are_refused()
    {
        var (api, co) = await f.NewCompanyAsync();
        var admin = await f.SignInAsync(ServerFixture.AdminLogin, ServerFixture.AdminPassword);
        // A whitespace group name, an empty unit, an empty category name and deleting a unit that
        // does not exist each surface as HttpRequestException.
        foreach (var call in new Func<Task>[] { () => api.CreateDatabaseGroupAsync(co, " "), () => api.CreateCompanyUnitAsync(co, ""),
                     () => api.CreateDocumentTemplateCategoryAsync(co, ""), () => api.DeleteCompanyUnitAsync(co, "нет") })
            await Assert.ThrowsAsync<HttpRequestException>(call);
        // The service admin is not a member of the company and is refused with
        // PermissionDeniedException.
        await Assert.ThrowsAsync<PermissionDeniedException>(() => admin.GetDatabaseGroupsAsync(co));
    }
}
