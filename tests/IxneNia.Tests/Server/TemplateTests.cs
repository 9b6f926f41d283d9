/*
 * Checks estimate template categories, templates, and estimates made from a template against the
 * in-process server. Template() builds the same two-item body every time, so the totals asserted
 * in each test follow from its numbers.
 */
using IxneNia.Models.Clients;
using IxneNia.Models.Estimates;
using IxneNia.Models.Objects;

namespace IxneNia.Tests.Server;

[Collection("server")]
public class TemplateTests(ServerFixture f)
{
    /// <summary>
    /// Totals: 10 × 200 = 2000, plus the 10% item markup, gives 2200. Then 100 × 30 = 3000 with no
    /// markup, 5200 in all, and the 5% estimate markup gives 5460.
    /// </summary>
    static EstimateTemplate Template(string title, Guid? category) => new()
    {
        Title = title, CategoryId = category, EstimateMarkupPercent = 5,
        Items = [new() { Name = "Кладка", Unit = "м2", Quantity = 10, Price = 200, MarkupPercent = 10 }, new() { Name = "Кирпич", Unit = "шт", Quantity = 100, Price = 30 }]
    };

    [Fact]
    public async Task Categories_are_created_listed_and_deleted()
    {
        var (api, co) = await f.NewCompanyAsync();
        var cat = await api.CreateEstimateTemplateCategoryAsync(co, "Кровля", "Крыши");

        var listed = Assert.Single(await api.GetEstimateTemplateCategoriesAsync(co));
        Assert.Equal((cat!.Id, "Кровля", "Крыши"), (listed.Id, listed.Name, listed.Description));

        await api.DeleteEstimateTemplateCategoryAsync(co, cat.Id);
        Assert.Empty(await api.GetEstimateTemplateCategoriesAsync(co));
    }

    [Fact]
    public async Task Templates_are_listed_by_category_read_updated_and_deleted()
    {
        var (api, co) = await f.NewCompanyAsync();
        var cat = await api.CreateEstimateTemplateCategoryAsync(co, "Стены");
        var t = await api.CreateEstimateTemplateAsync(co, Template("Стена", cat!.Id));
        await api.CreateEstimateTemplateAsync(co, Template("Другое", null));

        // Filtering by category returns only the template in it. The template with a null category
        // shows up only in the unfiltered list of two.
        var listed = Assert.Single(await api.GetEstimateTemplatesAsync(co, cat.Id));
        Assert.Equal((t!.Id, "Стены", 2, 5460m), (listed.Id, listed.CategoryName, listed.ItemsCount, listed.TotalCostValue));
        Assert.Equal(2, (await api.GetEstimateTemplatesAsync(co)).Count);

        var read = await api.GetEstimateTemplateAsync(co, t.Id);
        read!.Title = "Стена 2";
        // Dropping the brick line leaves 2200, and 2200 × 1.05 = 2310.
        read.Items.RemoveAt(1);
        await api.UpdateEstimateTemplateAsync(co, t.Id, read);
        var again = await api.GetEstimateTemplateAsync(co, t.Id);
        Assert.Equal(("Стена 2", 1, 2310m), (again!.Title, again.ItemsCount, again.TotalCostValue));

        await api.DeleteEstimateTemplateAsync(co, t.Id);
        Assert.Empty(await api.GetEstimateTemplatesAsync(co, cat.Id));
    }

    [Fact]
    public async Task Estimate_from_template_copies_its_items_onto_the_site()
    {
        var (api, co) = await f.NewCompanyAsync();
        var client = await api.CreateClientAsync(co, new ClientCreateDto { FirstName = "Олег" });
        var site = await api.CreateConstructionObjectAsync(co, new ConstructionObjectCreateDto { ClientId = client!.Id, Name = "Дом" });
        var t = await api.CreateEstimateTemplateAsync(co, Template("Стена", null));

        // The estimate is placed on the site with its own id and copies the template's items and
        // markup. Both of its total fields must already hold 5460.
        var e = await api.CreateEstimateFromTemplateAsync(co, t!.Id, site!.Id, "Смета на стену");

        var read = Assert.Single(await api.GetEstimatesAsync(co, site.Id));
        Assert.Equal((e!.Id, "Смета на стену", 5460m, 5460m, 5m), (read.Id, read.Title, read.TotalCostValue, read.TotalCost, read.EstimateMarkupPercent));
        Assert.Equal(["Кладка", "Кирпич"], read.Items.Select(i => i.Name));
        Assert.NotEqual(t.Id, read.Id);
        // An unknown template id is an HTTP error.
        await Assert.ThrowsAsync<HttpRequestException>(() => api.CreateEstimateFromTemplateAsync(co, Guid.NewGuid(), site.Id));
    }
}
