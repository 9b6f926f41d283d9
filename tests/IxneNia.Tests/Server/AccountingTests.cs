/*
 * Drives accounting calls through ApiClient against the server held by ServerFixture: accounts,
 * balances, counterparties, articles, incomes, expenses, transfers and refused access. Each test
 * works in the company that NewCompanyAsync hands it, and its Single and Empty checks assume that
 * company starts without such records. AccountAsync names an account after its opening balance,
 * and later checks read that back as the account name.
 */
using IxneNia.Models.Accounting;
using IxneNia.Models.Clients;
using IxneNia.Services;

namespace IxneNia.Tests.Server;

/// <summary>
/// Tests in the same xUnit collection do not run in parallel with each other.
/// </summary>
[Collection("server")]
public class AccountingTests(ServerFixture f)
{
    /// <summary>
    /// Builds a date within one fixed month from its day number, so date filters can be set up by
    /// day alone.
    /// </summary>
    static DateTime D(int day) => new(2024, 5, day);

    static async Task<Guid> AccountAsync(ApiClient api, Guid co, decimal start = 0)
        => (await api.CreateAccountAsync(co, new Account { Name = "Счёт " + start, CurrentBalance = start })).Id;

    [Fact]
    public async Task Accounts_and_company_accounts_are_the_same_records()
    {
        var (api, co) = await f.NewCompanyAsync();
        var made = await api.CreateAccountAsync(co, new Account { Name = "Касса", Details = "нал", CurrentBalance = 1000 });
        made.Name = "Сейф";
        await api.UpdateAccountAsync(co, made.Id, made);
        var dto = await api.CreateCompanyAccountAsync(co, new { name = "Банк", current_balance = 50m });
        dto.CurrentBalance = 80;
        await api.UpdateCompanyAccountAsync(co, dto.Id, dto);
        // Sending only details keeps the name and the balance of 80, as the listing below shows.
        await api.UpdateCompanyAccountAsync(co, dto.Id, new { details = "р/с" });
        // Order() makes the check independent of listing order. The account made through the plain
        // account calls also appears in this company-account listing.
        Assert.Equal(["Банк р/с 80", "Сейф нал 1000"], (await api.GetCompanyAccountsAsync(co)).Select(a => $"{a.Name} {a.Details} {a.CurrentBalance:0}").Order());

        await api.DeleteAccountAsync(co, made.Id);
        await api.DeleteCompanyAccountAsync(co, dto.Id);
        // Deleting one record through each API empties the plain account list.
        Assert.Empty(await api.GetAccountsAsync(co));
    }

    [Fact]
    public async Task Balances_add_incomes_and_transfers_and_take_done_expenses()
    {
        var (api, co) = await f.NewCompanyAsync();
        Guid a = await AccountAsync(api, co, 1000), b = await AccountAsync(api, co);
        await api.CreateIncomeAsync(co, new IncomeCreateDto { AccountId = a, Amount = 500 });
        await api.CreateExpenseAsync(co, new ExpenseCreateDto { AccountId = a, Amount = 200 });
        await api.CreateTransferAsync(co, new TransferCreateDto { FromAccountId = a, ToAccountId = b, Amount = 300 });
        var waiting = await api.CreateExpenseAsync(co, new ExpenseCreateDto { AccountId = b, Amount = 50, RequiresApproval = true });

        var balances = (await api.GetAccountBalancesAsync(co)).ToDictionary(x => x.AccountId, x => x.Balance);
        // Account a holds 1000 + 500 − 200 − 300 = 1000. Account b holds 300 from the transfer,
        // and the 50 expense awaiting approval is not yet taken off.
        Assert.Equal((1000m, 300m), (balances[a], balances[b]));

        await api.ApproveExpenseAsync(co, waiting.Id);
        // Approval takes the 50 off: 300 − 50 = 250.
        Assert.Equal(250m, (await api.GetAccountsAsync(co)).Single(x => x.Id == b).CurrentBalance);
    }

    [Fact]
    public async Task Counterparties_keep_or_detach_their_client_and_count_their_usage()
    {
        var (api, co) = await f.NewCompanyAsync();
        var client = await api.CreateClientAsync(co, new ClientCreateDto { FirstName = "Олег", LastName = "Котов" });
        var linked = await api.CreateCounterpartyAsync(co, new Counterparty { Name = "ООО Бетон", Inn = "7701", ClientId = client!.Id });
        var plain = await api.CreateCounterpartyAsync(co, new Counterparty { Name = "ИП Сидоров" });
        // Sorting by name in descending order puts ООО Бетон before ИП Сидоров, so the linked
        // client id comes first.
        Assert.Equal([client.Id, null], (await api.GetCounterpartiesAsync(co)).OrderByDescending(c => c.Name).Select(c => c.ClientId));

        var updated = await api.UpdateCounterpartyAsync(co, linked.Id, new Counterparty { Name = "ООО Бетон+" });
        // The update body has no Inn or ClientId, and the result has an empty Inn and no client,
        // so omitted fields are not kept from the old record.
        Assert.Equal(("ООО Бетон+", "", (Guid?)null), (updated.Name, updated.Inn, updated.ClientId));

        var acc = await AccountAsync(api, co);
        await api.CreateIncomeAsync(co, new IncomeCreateDto { AccountId = acc, Amount = 1, CounterpartyId = linked.Id });
        await api.CreateExpenseAsync(co, new ExpenseCreateDto { AccountId = acc, Amount = 1, CounterpartyId = linked.Id });
        await api.CreateFundRequestAsync(co, new FundRequestCreateDto { Bills = [new FundRequestBillCreateDto { CounterpartyId = linked.Id, Amount = 10 }] });
        var usage = await api.GetCounterpartyUsageAsync(co, linked.Id);
        // OperationsCount is 2, counting the income and the expense but not the bill.
        Assert.Equal((1, 1, 1, 2, true), (usage.BillsCount, usage.IncomesCount, usage.ExpensesCount, usage.OperationsCount, usage.HasUsage));

        await api.DeleteCounterpartyAsync(co, plain.Id);
        Assert.Equal(linked.Id, Assert.Single(await api.GetCounterpartiesAsync(co)).Id);
    }

    [Fact]
    public async Task Income_and_expense_articles_are_created_updated_and_deleted()
    {
        var (api, co) = await f.NewCompanyAsync();
        var inc = await api.CreateIncomeArticleAsync(co, new IncomeArticleDto { Name = "Аванс" });
        var exp = await api.CreateExpenseArticleAsync(co, new ExpenseArticleDto { Name = "Материалы" });
        await api.UpdateIncomeArticleAsync(co, inc.Id, new IncomeArticleDto { Name = "Аванс+" });
        await api.UpdateExpenseArticleAsync(co, exp.Id, new ExpenseArticleDto { Name = "Бетон" });
        // Assert.Single on each list shows that the updates replaced the names rather than adding
        // articles.
        Assert.Equal(("Аванс+", "Бетон"), (Assert.Single(await api.GetIncomeArticlesAsync(co)).Name, Assert.Single(await api.GetExpenseArticlesAsync(co)).Name));

        await api.DeleteIncomeArticleAsync(co, inc.Id);
        await api.DeleteExpenseArticleAsync(co, exp.Id);
        Assert.Equal(0, (await api.GetIncomeArticlesAsync(co)).Count + (await api.GetExpenseArticlesAsync(co)).Count);
    }

    [Theory]
    [InlineData("dates"), InlineData("client"), InlineData("site"), InlineData("estimate")]
    public async Task Incomes_and_expenses_are_filtered(string by)
    {
        var (api, co) = await f.NewCompanyAsync();
        var acc = await AccountAsync(api, co);
        var g = Guid.NewGuid();
        // For each kind, there is an entry of 10 on day 1 with no links and an entry of 11 on day
        // 10 linked by the fresh id g to client, site and estimate.
        for (var i = 0; i < 2; i++)
        {
            Guid? link = i == 1 ? g : null;
            await api.CreateIncomeAsync(co, new IncomeCreateDto { AccountId = acc, Amount = 10 + i, Date = D(1 + 9 * i), ClientId = link, ConstructionObjectId = link, EstimateId = link });
            await api.CreateExpenseAsync(co, new ExpenseCreateDto { AccountId = acc, Amount = 10 + i, Date = D(1 + 9 * i), ClientId = link, ConstructionObjectId = link, EstimateId = link });
        }
        // P hands g only to the filter the case names, and the dates case spans days 5 to 15. Each
        // case must leave only the entry of 11.
        Guid? P(string k) => by == k ? g : null;
        DateTime? from = by == "dates" ? D(5) : null, to = from?.AddDays(10);
        Assert.Equal(11m, Assert.Single(await api.GetIncomesAsync(co, from, to, P("client"), P("site"), P("estimate"))).Amount);
        Assert.Equal(11m, Assert.Single(await api.GetExpensesAsync(co, from, to, P("client"), P("site"), P("estimate"))).Amount);
    }

    [Fact]
    public async Task Income_is_read_updated_with_nulls_clearing_fields_and_deleted()
    {
        var (api, co) = await f.NewCompanyAsync();
        var acc = await AccountAsync(api, co);
        var article = await api.CreateIncomeArticleAsync(co, new IncomeArticleDto { Name = "Аванс" });
        var made = await api.CreateIncomeAsync(co, new IncomeCreateDto { AccountId = acc, Amount = 100, Date = D(3), Description = "аванс", IncomeArticleId = article.Id });
        // Счёт 0 is the name AccountAsync gives an account opened with 0.
        Assert.Equal(("Аванс", "Счёт 0"), (made.IncomeArticleName, made.AccountDisplay));

        // The update omits Description and IncomeArticleId, and the read shows both as null, so
        // omitted values clear the stored ones.
        await api.UpdateIncomeAsync(co, made.Id, new IncomeCreateDto { AccountId = acc, Amount = 150, Date = D(4) });
        var read = await api.GetIncomeAsync(co, made.Id);
        Assert.Equal((150m, D(4), null, null), (read!.Amount, read.Date, read.Description, read.IncomeArticleId));

        await api.DeleteIncomeAsync(co, made.Id);
        Assert.Empty(await api.GetIncomesAsync(co));
    }

    [Fact]
    public async Task Expenses_are_updated_approved_filtered_by_approval_and_deleted()
    {
        var (api, co) = await f.NewCompanyAsync();
        var acc = await AccountAsync(api, co);
        var plain = await api.CreateExpenseAsync(co, new ExpenseCreateDto { AccountId = acc, Amount = 40 });
        var asked = await api.CreateExpenseAsync(co, new ExpenseCreateDto { AccountId = acc, Amount = 70, RequiresApproval = true });
        await api.UpdateExpenseAsync(co, plain.Id, new ExpenseCreateDto { AccountId = acc, Amount = 45, Description = "доставка" });
        // true returns the expense awaiting approval; false returns the plain one with its update
        // applied.
        Assert.Equal(asked.Id, Assert.Single(await api.GetExpensesAsync(co, requiresApproval: true)).Id);
        var p = Assert.Single(await api.GetExpensesAsync(co, requiresApproval: false));
        Assert.Equal(("доставка", 45m), (p.Description, p.Amount));

        Assert.NotNull((await api.ApproveExpenseAsync(co, asked.Id)).ApprovedAt);
        // Approving an expense created without RequiresApproval fails with an HTTP error.
        await Assert.ThrowsAsync<HttpRequestException>(() => api.ApproveExpenseAsync(co, plain.Id));

        await api.DeleteExpenseAsync(co, plain.Id);
        Assert.Equal(asked.Id, Assert.Single(await api.GetExpensesAsync(co)).Id);
    }

    [Fact]
    public async Task Transfers_are_listed_by_dates_read_updated_and_deleted()
    {
        var (api, co) = await f.NewCompanyAsync();
        Guid a = await AccountAsync(api, co, 100), b = await AccountAsync(api, co);
        await api.CreateTransferAsync(co, new TransferCreateDto { FromAccountId = a, ToAccountId = b, Amount = 10, Date = D(1) });
        var late = await api.CreateTransferAsync(co, new TransferCreateDto { FromAccountId = a, ToAccountId = b, Amount = 20, Date = D(20) });
        // Days 10 to 25 hold only the day-20 transfer.
        Assert.Equal(late.Id, Assert.Single(await api.GetTransfersAsync(co, D(10), D(25))).Id);

        // The update reverses the direction: from the account opened with 0 to the one opened with
        // 100.
        await api.UpdateTransferAsync(co, late.Id, new TransferCreateDto { FromAccountId = b, ToAccountId = a, Amount = 25, Date = D(20), Comment = "назад" });
        var read = await api.GetTransferAsync(co, late.Id);
        Assert.Equal((25m, "назад", "Счёт 0", "Счёт 100"), (read!.Amount, read.Comment, read.FromAccountName, read.ToAccountName));

        await api.DeleteTransferAsync(co, late.Id);
        // Only the day-1 transfer remains.
        Assert.Single(await api.GetTransfersAsync(co));
    }

    [Fact]
    public async Task Another_company_and_unknown_records_are_refused()
    {
        var (api, co) = await f.NewCompanyAsync();
        // A second sign-in with the fixture's admin login, which these checks expect to be refused
        // for this company.
        var stranger = await f.SignInAsync(ServerFixture.AdminLogin, ServerFixture.AdminPassword);
        // Creating is refused with PermissionDeniedException. Reads raise HttpRequestException
        // instead, and its message carries the status name: Forbidden here, and NotFound for an
        // unknown income id.
        await Assert.ThrowsAsync<PermissionDeniedException>(() => stranger.CreateCompanyAccountAsync(co, new { name = "x" }));
        var e = await Assert.ThrowsAsync<HttpRequestException>(() => stranger.GetAccountsAsync(co));
        Assert.Contains("Forbidden", e.Message);
        e = await Assert.ThrowsAsync<HttpRequestException>(() => api.GetIncomeAsync(co, Guid.NewGuid()));
        Assert.Contains("NotFound", e.Message);
    }
}
