/*
 * Integration tests for the owner reports: project profitability, the owner project report with
 * its filters, the per-item estimate report, profit and loss, and salary. ProjectAsync makes a
 * client, site and two-item estimate with known plan figures, and AccountAsync makes an account to
 * book money against. Each test then books incomes, expenses, bills and payments, and compares the
 * report with totals worked out by hand from those figures.
 */
using IxneNia.Models.Accounting;
using IxneNia.Models.Clients;
using IxneNia.Models.Estimates;
using IxneNia.Models.Objects;
using IxneNia.Services;

namespace IxneNia.Tests.Server;

[Collection("server")]
public class ReportTests(ServerFixture f)
{
    /// <summary>
    /// All fixed dates fall in one month, so a test can place entries inside or outside a report
    /// period by the day alone.
    /// </summary>
    static DateTime D(int day) => new(2024, 6, day);

    // Client, site and an estimate: 10 × 100 at 20 % markup and 2 × 500 (cost 2000, sale 2200).
    static async Task<(Guid Client, Guid Site, Estimate Est)> ProjectAsync(ApiClient api, Guid co, string name, EstimateStatus status = EstimateStatus.Черновик)
    {
        // The caller's name becomes the client's last name and is added to the site and estimate
        // titles. The owner report test tells rows apart by its first letter.
        var client = await api.CreateClientAsync(co, new ClientCreateDto { FirstName = "Олег", LastName = name });
        var site = await api.CreateConstructionObjectAsync(co, new ConstructionObjectCreateDto { ClientId = client!.Id, Name = "Дом " + name });
        var est = await api.CreateEstimateAsync(co, new Estimate
        {
            Title = "Смета " + name, ConstructionObjectId = site!.Id, Status = status,
            Items = [new EstimateItem { Name = "Сваи", Quantity = 10, Price = 100, MarkupPercent = 20 }, new EstimateItem { Name = "Кровля", Quantity = 2, Price = 500 }]
        });
        return (client.Id, site.Id, est!);
    }

    /// <summary>
    /// The account is made without an opening balance, since only report figures are checked.
    /// </summary>
    static async Task<Guid> AccountAsync(ApiClient api, Guid co) => (await api.CreateAccountAsync(co, new Account { Name = "Касса" })).Id;

    [Fact]
    public async Task Project_profitability_takes_the_estimate_incomes_and_expenses()
    {
        var (api, co) = await f.NewCompanyAsync();
        var (_, _, est) = await ProjectAsync(api, co, "Котов");
        var acc = await AccountAsync(api, co);
        await api.CreateIncomeAsync(co, new IncomeCreateDto { AccountId = acc, Amount = 1500, EstimateId = est.Id });
        await api.CreateExpenseAsync(co, new ExpenseCreateDto { AccountId = acc, Amount = 900, EstimateId = est.Id });
        // This expense is tied to no estimate and is expected to stay out of the profitability
        // row.
        await api.CreateExpenseAsync(co, new ExpenseCreateDto { AccountId = acc, Amount = 77 });

        var row = Assert.Single((await api.GetProjectProfitabilityAsync(co))!);
        Assert.Equal((est.Id, "Смета Котов", "Котов Олег", "Дом Котов"), (row.EstimateId, row.EstimateTitle, row.ClientName, row.ConstructionObjectName));
        // The profit is 1500 − 900 = 600, and the margin is 600 / 1500 = 40 %.
        Assert.Equal((1500m, 900m, 600m, 40m), (row.Income, row.Expense, row.Profit, row.MarginPercent));
    }

    [Theory]
    [InlineData(null, true, false, "A")]
    [InlineData(null, false, false, "A B C")]
    [InlineData("client", false, false, "B")]
    [InlineData("site", false, false, "B")]
    [InlineData("estimate", true, false, "A")]
    [InlineData(null, false, true, "A")]
    public async Task Owner_project_report_filters_rows_and_sums_them(string? by, bool activeClients, bool activeEstimates, string expected)
    {
        var (api, co) = await f.NewCompanyAsync();
        var a = await ProjectAsync(api, co, "A");
        var b = await ProjectAsync(api, co, "B", EstimateStatus.Завершенная);
        // B is stored as completed directly and its client is closed explicitly. C below reaches
        // the same client status through an update.
        await api.UpdateClientStatusAsync(co, b.Client, ClientStatus.Закрытый);
        // C's only estimate is completed, so the client is closed without a status of its own.
        var c = await ProjectAsync(api, co, "C");
        c.Est.Status = EstimateStatus.Завершенная;
        await api.UpdateEstimateAsync(co, c.Est.Id, c.Est);
        // Shows that completing C's only estimate closed C's client, which the active-clients
        // filter depends on.
        Assert.Equal(ClientStatus.Закрытый, (await api.GetClientsAsync(co)).Single(x => x.Id == c.Client).Status);
        var acc = await AccountAsync(api, co);
        // Income goes to A only, so FactIncome differs between rows and the summary must add them
        // up.
        await api.CreateIncomeAsync(co, new IncomeCreateDto { AccountId = acc, Amount = 1000, EstimateId = a.Est.Id });

        var report = await api.GetOwnerProjectReportAsync(co, by == "client" ? b.Client : null, by == "site" ? b.Site : null,
            by == "estimate" ? a.Est.Id : null, activeClients, activeEstimates);
        // Each row is reduced to the first letter of its client name, and the letters are sorted
        // so that the row order does not matter.
        Assert.Equal(expected, string.Join(" ", report!.Rows.Select(r => r.ClientName[0]).Order()));
        var n = report.Rows.Count;
        // Every project has the same plan, so each summary figure is n times the per-project 2200
        // sale, 2000 cost and 200 profit.
        Assert.Equal((2200m * n, 2000m * n, 200m * n), (report.Summary.PlannedSale, report.Summary.PlannedCost, report.Summary.PlannedProfit));
        Assert.Equal(report.Rows.Sum(r => r.FactIncome), report.Summary.FactIncome);
        // EstimateId comes back as a string and must match the estimate of the row's own project.
        Assert.All(report.Rows, r => Assert.Equal(r.EstimateId, (r.ClientName[0] switch { 'A' => a, 'B' => b, _ => c }).Est.Id.ToString()));
    }

    [Fact]
    public async Task Estimate_items_report_shares_bills_and_expenses_among_items()
    {
        var (api, co) = await f.NewCompanyAsync();
        var (client, site, est) = await ProjectAsync(api, co, "Котов");
        string piles = est.Items.Single(i => i.Name == "Сваи").Id.ToString(), roof = est.Items.Single(i => i.Name == "Кровля").Id.ToString();
        var acc = await AccountAsync(api, co);
        // Each bill has a single line whose amount is the whole bill, tied to one estimate item.
        FundRequestBillCreateDto Bill(string item, decimal amount) => new()
        {
            Amount = amount, ClientId = client, ConstructionObjectId = site, EstimateId = est.Id,
            EstimateItems = [new FundRequestBillItemDto { EstimateItemId = Guid.Parse(item), Amount = amount }]
        };
        var ordered = await api.CreateFundRequestAsync(co, new FundRequestCreateDto { Type = FundRequestType.Project, Bills = [Bill(piles, 800)] });
        await api.CreateFundRequestAsync(co, new FundRequestCreateDto { Type = FundRequestType.Project, Bills = [Bill(roof, 100)] });
        var billId = ordered.Bills[0].Id;
        // Only the piles bill is approved and 300 of it paid. The roof bill stays unapproved.
        await api.ApproveFundRequestAsync(co, ordered.Id, billId);
        await api.MarkFundRequestBillPaidAsync(co, ordered.Id, billId, 300, D(3), acc);
        // This expense goes against the roof item, while the 50 expense below names no item and
        // counts as off-estimate.
        await api.CreateExpenseAsync(co, new ExpenseCreateDto { AccountId = acc, Amount = 1200, EstimateId = est.Id, ItemId = roof });
        await api.CreateExpenseAsync(co, new ExpenseCreateDto { AccountId = acc, Amount = 50, EstimateId = est.Id });

        var report = (await api.GetOwnerEstimateItemsReportAsync(co, est.Id))!;
        var p = report.Rows.Single(r => r.ItemId == piles);
        // Piles: planned 1000 cost and 1200 sale, 800 ordered, 300 paid. That leaves 800 − 300 =
        // 500 outstanding, with 800 committed.
        Assert.Equal((1000m, 1200m, 800m, 300m, 500m, 800m, "low"), (p.PlannedCost, p.PlannedSale, p.OrderedCost, p.FactCost, p.OutstandingLiabilities, p.CommittedCost, p.RiskLevel));
        var r = report.Rows.Single(r => r.ItemId == roof);
        // Roof: 1200 of fact cost against a planned 1000, with the unapproved 100 bill pending.
        // The expected 300 overrun equals 1200 + 100 − 1000.
        Assert.Equal((1200m, 100m, 300m, "high"), (r.FactCost, r.PendingApprovalCost, r.OverrunAmount, r.RiskLevel));
        var s = report.Summary;
        // Two items with one at risk. The one off-estimate entry is 50, and the total fact cost is
        // 300 + 1200 + 50 = 1550.
        Assert.Equal((2, 1, 1, 50m, 1550m), (s.ItemsCount, s.RiskyItemsCount, s.OffEstimateItemsCount, s.OffEstimateFactCost, s.FactCost));
    }

    [Fact]
    public async Task Pnl_report_sums_the_period_by_article_without_loans()
    {
        var (api, co) = await f.NewCompanyAsync();
        var acc = await AccountAsync(api, co);
        var advance = await api.CreateIncomeArticleAsync(co, new IncomeArticleDto { Name = "Аванс" });
        var materials = await api.CreateExpenseArticleAsync(co, new ExpenseArticleDto { Name = "Материалы" });
        // A 1000 income with an article, a 500 income without one, and a 700 loan, all on day 5.
        foreach (var (amount, article, loan) in new[] { (1000m, (Guid?)advance.Id, false), (500m, null, false), (700m, null, true) })
            await api.CreateIncomeAsync(co, new IncomeCreateDto { AccountId = acc, Amount = amount, Date = D(5), IncomeArticleId = article, IsLoan = loan });
        // Day 7 falls inside the 1–20 period and day 25 outside it, so only 300 of expenses
        // counts.
        await api.CreateExpenseAsync(co, new ExpenseCreateDto { AccountId = acc, Amount = 300, Date = D(7), ExpenseArticleId = materials.Id });
        await api.CreateExpenseAsync(co, new ExpenseCreateDto { AccountId = acc, Amount = 100, Date = D(25) });

        var pnl = (await api.GetPnlReportAsync(co, D(1), D(20)))!;
        // Income is 1000 + 500 = 1500 because the 700 loan is left out. Profit is 1500 − 300 =
        // 1200.
        Assert.Equal((D(1), 1500m, 300m, 1200m), (pnl.DateFrom, pnl.TotalIncome, pnl.TotalExpense, pnl.Profit));
        // Income without an article is grouped under a "Без статьи" row.
        Assert.Equal(["Аванс 1000", "Без статьи 500"], pnl.IncomeRows.Select(x => $"{x.ArticleName} {x.Amount:0}").Order());
        Assert.Equal(materials.Id, Assert.Single(pnl.ExpenseRows).ArticleId);
    }

    [Fact]
    public async Task Salary_report_sums_salary_expenses_per_recipient()
    {
        var (api, co) = await f.NewCompanyAsync();
        var acc = await AccountAsync(api, co);
        var ivan = await api.CreateCounterpartyAsync(co, new Counterparty { Name = "Иванов" });
        var petr = await api.CreateCounterpartyAsync(co, new Counterparty { Name = "Петров" });
        // Two salary expenses for the first counterparty and one for the second. The 999
        // operational expense is excluded by type.
        foreach (var (who, amount, type) in new[] { (ivan, 100m, "salary"), (ivan, 50m, "salary"), (petr, 70m, "salary"), (ivan, 999m, "operational") })
            await api.CreateExpenseAsync(co, new ExpenseCreateDto { AccountId = acc, Amount = amount, CounterpartyId = who.Id, ExpenseType = type });

        var report = (await api.GetOwnerSalaryReportAsync(co))!;
        // The total is 100 + 50 + 70 = 220, and each counterparty gets one row with its summed
        // amount.
        Assert.Equal(220m, report.Total);
        Assert.Equal(["Иванов 150", "Петров 70"], report.Rows.Select(x => $"{x.CounterpartyName} {x.Amount:0}").Order());
    }

    [Fact]
    public async Task Estimate_items_report_of_an_unknown_estimate_is_refused()
    {
        var (api, co) = await f.NewCompanyAsync();
        // A random estimate id is refused, and the exception message is expected to contain the
        // NotFound status name.
        var e = await Assert.ThrowsAsync<HttpRequestException>(() => api.GetOwnerEstimateItemsReportAsync(co, Guid.NewGuid()));
        Assert.Contains("NotFound", e.Message);
    }
}
