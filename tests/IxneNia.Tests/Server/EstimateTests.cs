/*
 * Integration tests that drive the estimate endpoints through a company-scoped API client against
 * the shared "server" fixture. EstimateSetup builds each scenario: a new company, a client, a site
 * for that client and one draft estimate whose totals all tests rely on. The tests then create,
 * read back, list, update, delete and calculator-generate estimates. They also check that a wrong
 * site or another company's id is refused. Each test starts from its own new company, so lists
 * only ever hold the estimates that test made.
 */
using IxneNia.Models.Clients;
using IxneNia.Models.Estimates;
using IxneNia.Models.Objects;
using IxneNia.Services;

namespace IxneNia.Tests.Server;

/// <summary>A fresh company with a client's site and one estimate on it (totals 5000 cost, 5200 with markup).</summary>
public static class EstimateSetup
{
    /// <summary>
    /// The two lines give the setup's figures: masonry is 10 × 200 = 2000, or 2200 with its 10 %
    /// markup, and bricks are 100 × 30 = 3000 with no markup. That makes a base cost of 5000 and a
    /// total of 5200. Unforeseen expenses at 2 % of 5200 are 104, and after the 200 discount the
    /// final total is 5104.
    /// </summary>
    public static Estimate Draft(Guid site, string title = "Дом") => new()
    {
        Title = title, ConstructionObjectId = site, UnforeseenExpensesPercent = 2, DiscountAmount = 200,
        Items = [new() { Name = "Кладка", Unit = "м2", Quantity = 10, Price = 200, MarkupPercent = 10 }, new() { Name = "Кирпич", Unit = "шт", Quantity = 100, Price = 30 }]
    };

    /// <summary>
    /// Runs in dependency order: the site needs the client's id, and the estimate needs the site's
    /// id. The null-forgiving operators rest on each create call returning the created record.
    /// </summary>
    public static async Task<(ApiClient Api, Guid Co, Guid Site, Estimate E)> NewAsync(ServerFixture f)
    {
        var (api, co) = await f.NewCompanyAsync();
        // The names set here come back later as the estimate's client name in last-name-first
        // order.
        var client = await api.CreateClientAsync(co, new ClientCreateDto { FirstName = "Олег", LastName = "Сидоров", Phone = "+7 900 000-00-00" });
        var site = await api.CreateConstructionObjectAsync(co, new ConstructionObjectCreateDto { ClientId = client!.Id, Name = "Дача", Address = "Тверь" });
        return (api, co, site!.Id, (await api.CreateEstimateAsync(co, Draft(site.Id)))!);
    }
}

[Collection("server")]
public class EstimateTests(ServerFixture f)
{
    [Fact]
    public async Task Created_estimate_gets_item_ids_and_totals_and_reads_back_with_site_and_client()
    {
        var (api, co, site, e) = await EstimateSetup.NewAsync(f);
        Assert.All(e.Items, i => Assert.NotEqual(Guid.Empty, i.Id));
        // 5000 and 5200 are the base cost and the marked-up total from Draft. 104 is 2 % of 5200,
        // and 5104 is 5200 + 104 − 200 discount. A new estimate is expected to start with status
        // Черновик.
        Assert.Equal((5000m, 5200m, 104m, 5104m, EstimateStatus.Черновик), (e.BaseCostValue, e.TotalCostValue, e.UnforeseenExpensesAmount, e.FinalTotalCost, e.Status));

        // Reading the estimate back is expected to fill in the site name, the site address and the
        // client's full name, which the create response is not checked for.
        var read = (await api.GetEstimateAsync(e.Id, co))!;
        Assert.Equal(("Дом", site, "Дача", "Тверь", "Сидоров Олег", 2, 5200m), (read.Title, read.ConstructionObjectId, read.ConstructionObjectName,
            read.ConstructionObjectAddress, read.ClientName, read.ItemsCount, read.TotalCostValue));
        // The item ids given out on create must survive a read back unchanged, in the same order.
        Assert.Equal(e.Items.Select(i => (i.Id, i.Name, i.Quantity)), read.Items.Select(i => (i.Id, i.Name, i.Quantity)));
    }

    [Fact]
    public async Task Lists_filter_by_site_and_status_from_bare_and_paged_answers()
    {
        var (api, co, site, e) = await EstimateSetup.NewAsync(f);
        // Reuses the setup's client, so the second site belongs to the same client and only the
        // site filter separates the two estimates.
        var client = (await api.GetConstructionObjectAsync(co, site))!.ClientId;
        var other = await api.CreateConstructionObjectAsync(co, new ConstructionObjectCreateDto { ClientId = client, Name = "Баня" });
        var old = EstimateSetup.Draft(other!.Id, "Старая");
        // The second estimate is stored directly in status НеАктуальная, which the "archived"
        // filter below is expected to select.
        old.Status = EstimateStatus.НеАктуальная;
        await api.CreateEstimateAsync(co, old);

        // Only the setup estimate is on the first site, so a single row is expected.
        var bySite = Assert.Single(await api.GetEstimatesAsync(co, site)); // a site's list comes bare, the company's paged
        Assert.Equal((e.Id, 2, 5200m), (bySite.Id, bySite.Items.Count, bySite.TotalCostValue));
        // The company-wide list filtered by "archived" should return only the НеАктуальная
        // estimate, and unfiltered it should return both.
        Assert.Equal("Старая", Assert.Single(await api.GetGlobalEstimatesAsync(co, "archived")).Title);
        Assert.Equal(2, (await api.GetGlobalEstimatesAsync(co)).Count);
        // Combines the site filter with the "draft" status filter, so only the setup estimate
        // matches.
        Assert.Equal(e.Id, Assert.Single(await api.GetEstimatesByCompanyAsync(co, site, "draft")).Id);
    }

    [Fact]
    public async Task Update_keeps_ids_adds_and_drops_items_and_recomputes_totals()
    {
        var (api, co, _, e) = await EstimateSetup.NewAsync(f);
        e.Title = "Дом 2";
        // Item 0 at quantity 20 costs 20 × 200 = 4000, or 4400 with its 10 % markup.
        e.Items[0].Quantity = 20;
        // Marking item 1 as deleted drops the 3000 of bricks from the totals.
        e.Items[1].IsDeleted = true;
        // The new window line adds 5 × 100 = 500, so the expected total is 4400 + 500 = 4900, with
        // 2 items left.
        e.Items.Add(new() { Name = "Окно", Unit = "шт", Quantity = 5, Price = 100 });

        var saved = await api.UpdateEstimateAsync(co, e.Id, e);
        Assert.Equal(("Дом 2", 4900m, 2), (saved.Title, saved.TotalCostValue, saved.ItemsCount));
        var read = (await api.GetEstimateAsync(e.Id, co))!;
        // Items that already existed keep their id through the update. The new item is expected to
        // get a non-empty id from the server.
        Assert.Equal(e.Items[0].Id, read.Items[0].Id);
        Assert.Equal(["Кладка", "Окно"], read.Items.Select(i => i.Name));
        Assert.NotEqual(Guid.Empty, read.Items[1].Id);
        // Updating a random estimate id is refused with an HTTP error rather than creating a new
        // estimate.
        await Assert.ThrowsAsync<HttpRequestException>(() => api.UpdateEstimateAsync(co, Guid.NewGuid(), e));
    }

    [Fact]
    public async Task Deleted_estimate_is_gone_and_a_second_delete_is_no_error()
    {
        var (api, co, _, e) = await EstimateSetup.NewAsync(f);
        await api.DeleteEstimateAsync(co, e.Id);
        // A second delete of the same estimate must not throw. Reading it afterwards does throw.
        await api.DeleteEstimateAsync(co, e.Id);
        await Assert.ThrowsAsync<HttpRequestException>(() => api.GetEstimateAsync(e.Id, co));
        // The company's only estimate was deleted, so the company-wide list is empty.
        Assert.Empty(await api.GetGlobalEstimatesAsync(co));
    }

    [Fact]
    public async Task Calculator_builds_the_estimate_from_the_house_figures()
    {
        var (api, co, site, _) = await EstimateSetup.NewAsync(f);
        // The small request turns off external engineering and leaves the other house figures at
        // their defaults.
        var small = (await api.CreateEstimateFromCalculatorAsync(co, new EstimateCalculationRequest { ConstructionObjectId = site, IncludeExternalEngineering = false }))!;
        // A larger heated area and 30 piles should yield more lines and a higher total than the
        // small request.
        var big = (await api.CreateEstimateFromCalculatorAsync(co, new EstimateCalculationRequest { ConstructionObjectId = site, HeatedArea = 200, PilesCount = 30 }))!;

        Assert.True(big.ItemsCount > small.ItemsCount && big.TotalCost > small.TotalCost);
        var read = (await api.GetEstimateAsync(big.EstimateId, co))!;
        // A calculator estimate gets a fixed title and 2 % unforeseen expenses. Its stored item
        // count and total match the calculator's answer.
        Assert.Equal(("Смета из калькулятора", big.ItemsCount, big.TotalCost, 2m), (read.Title, read.Items.Count, read.TotalCost, read.UnforeseenExpensesPercent));
        // The pile count of 30 is expected to show up as some item's quantity.
        Assert.Contains(read.Items, i => i.Quantity == 30);
    }

    [Fact]
    public async Task Unknown_site_or_foreign_company_is_refused()
    {
        var (api, co, _, _) = await EstimateSetup.NewAsync(f);
        // The second company is created under the fixture's admin login, so the setup's client has
        // no rights in it.
        var (_, foreign) = await f.NewCompanyAsync(ServerFixture.AdminLogin, ServerFixture.AdminPassword);
        // In the user's own company, an unknown site id is refused by the server with an HTTP
        // error.
        await Assert.ThrowsAsync<HttpRequestException>(() => api.CreateEstimateAsync(co, EstimateSetup.Draft(Guid.NewGuid())));
        // For the foreign company, the client is expected to raise PermissionDeniedException. This
        // holds even with an empty site id, so the refusal does not depend on the site.
        await Assert.ThrowsAsync<PermissionDeniedException>(() => api.CreateEstimateAsync(foreign, EstimateSetup.Draft(Guid.Empty)));
    }
}
