/*
 * Integration tests for fund requests, which group one or more bills that each move through their
 * own approval and payment states. Small helpers build bills: Bill makes a plain operational bill,
 * and ProjectAsync makes an estimate together with a factory for project bills tied to it. Line
 * makes one bill line per estimate item. The tests cover create and read back, the client-side
 * checks that stop invalid requests, list filters and paging, updates and deletes, access grants
 * and document upload. They then cover bill status moves, payments that turn into expenses, and
 * the per-item billed summary. The last test runs BillValidationHelper on bills read back from the
 * server.
 */
using IxneNia.Models.Accounting;
using IxneNia.Models.Clients;
using IxneNia.Models.Estimates;
using IxneNia.Models.Objects;
using IxneNia.Services;
using IxneNia.Shared.Helpers;

namespace IxneNia.Tests.Server;

[Collection("server")]
public class FundRequestTests(ServerFixture f)
{
    /// <summary>
    /// Every plain bill names the same counterparty, which the read-back test checks on each bill.
    /// </summary>
    static FundRequestBillCreateDto Bill(decimal amount, string title = "Счет") => new() { Title = title, Amount = amount, CounterpartyName = "ООО Кирпич" };

    /// <summary>
    /// The request's CompanyId is set to the same company as the route, and the bills keep their
    /// given order.
    /// </summary>
    static async Task<FundRequest> NewAsync(ApiClient api, Guid co, string title, params FundRequestBillCreateDto[] bills)
        => await api.CreateFundRequestAsync(co, new FundRequestCreateDto { CompanyId = co, Title = title, Bills = bills.ToList() });

    /// <summary>A client, site and two-item estimate (10 × 100 and 5 × 40), and a project bill template on them.</summary>
    static async Task<(Estimate Estimate, Func<decimal, FundRequestBillItemDto[], FundRequestBillCreateDto> Bill)> ProjectAsync(ApiClient api, Guid co)
    {
        // The client and site exist only so the project bills can point at them. The estimate's
        // two items give a planned quantity of 10 and 5 for the later checks.
        var client = await api.CreateClientAsync(co, new ClientCreateDto { FirstName = "Олег", LastName = "Сидоров" });
        var site = await api.CreateConstructionObjectAsync(co, new ConstructionObjectCreateDto { ClientId = client!.Id, Name = "Дом" });
        var est = (await api.CreateEstimateAsync(co, new Estimate
        {
            Title = "Смета дома", ConstructionObjectId = site!.Id,
            Items = { new() { Name = "Кладка", Unit = "м3", Quantity = 10, Price = 100 }, new() { Name = "Штукатурка", Unit = "м2", Quantity = 5, Price = 40 } }
        }))!;
        // The factory closes over the client, site and estimate ids, so each bill it makes is a
        // project bill for this estimate. Only its amount and lines differ.
        return (est, (amount, items) => new FundRequestBillCreateDto
        {
            Title = "Материалы", Amount = amount, ClientId = client.Id, ConstructionObjectId = site.Id, EstimateId = est.Id, EstimateItems = items.ToList()
        });
    }

    /// <summary>
    /// The line amount is always quantity × price. With no counterparty given, each line gets a
    /// fresh random one; Guid.Empty can be passed to leave it unset.
    /// </summary>
    static FundRequestBillItemDto Line(EstimateItem item, decimal qty, decimal price, Guid? counterparty = null) => new()
    {
        EstimateItemId = item.Id, Name = item.Name, Quantity = qty, Price = price, Amount = qty * price, CounterpartyId = counterparty ?? Guid.NewGuid()
    };

    [Fact]
    public async Task A_request_is_created_and_read_back_with_its_bills()
    {
        var (api, co) = await f.NewCompanyAsync();
        var made = await NewAsync(api, co, "Закупка", Bill(500, "Кирпич"), Bill(120, "Доставка"));

        var read = await api.GetFundRequestAsync(co, made.Id);
        // A new request and each of its bills are expected to start in status Submitted, and each
        // bill points back to its request.
        Assert.Equal(("Закупка", FundRequestStatus.Submitted, co), (read.Title, read.Status, read.CompanyId));
        Assert.Equal([("Кирпич", 500m), ("Доставка", 120m)], read.Bills.Select(b => (b.Title!, b.Amount)));
        Assert.All(read.Bills, b => Assert.Equal((FundRequestStatus.Submitted, made.Id, "ООО Кирпич"), (b.Status, b.RequestId, b.CounterpartyName)));
    }

    /// <summary>
    /// All four combinations are expected to be refused: an operational request with no bill, an
    /// operational bill that names a client, and a project bill with no client. The last case is an
    /// operational non-cash bill that does not require an invoice document.
    /// </summary>
    [Theory]
    [InlineData(FundRequestType.Operational, false, false, true)]
    [InlineData(FundRequestType.Operational, true, true, true)]
    [InlineData(FundRequestType.Project, true, false, true)]
    [InlineData(FundRequestType.Operational, true, false, false)]
    public async Task An_invalid_request_is_refused_before_it_is_sent(FundRequestType type, bool withBill, bool withClient, bool invoice)
    {
        var (api, co) = await f.NewCompanyAsync();
        var bill = Bill(100);
        (bill.ClientId, bill.PaymentMethod, bill.RequiresInvoiceDocument) = (withClient ? Guid.NewGuid() : null, PaymentMethod.NonCash, invoice);
        var dto = new FundRequestCreateDto { CompanyId = co, Type = type, Bills = withBill ? [bill] : [] };

        // The ArgumentException comes from the client side, and the empty list below shows that
        // nothing reached the server.
        await Assert.ThrowsAsync<ArgumentException>(() => api.CreateFundRequestAsync(co, dto));
        Assert.Empty(await api.GetFundRequestsAsync(co));
    }

    [Fact]
    public async Task The_list_filters_by_bill_status_search_and_dates_and_pages()
    {
        var (api, co) = await f.NewCompanyAsync();
        var a = await NewAsync(api, co, "Бетон", Bill(100));
        await NewAsync(api, co, "Арматура", Bill(200));
        await NewAsync(api, co, "Доска", Bill(300));
        // Approving bill 0 of the first request makes it the only Approved one, while the other
        // two stay Submitted.
        await api.ApproveFundRequestAsync(co, a.Id, a.Bills[0].Id);
        static string[] Titles(List<FundRequest> l) => l.Select(r => r.Title!).ToArray();

        Assert.Equal(["Бетон"], Titles(await api.GetFundRequestsAsync(co, FundRequestStatus.Approved)));
        Assert.Equal(["Арматура", "Доска"], Titles(await api.GetFundRequestsAsync(co, FundRequestStatus.Submitted)));
        // The search uses a lowercase fragment, so a match on the capitalised title means the
        // search ignores case.
        Assert.Equal(["Доска"], Titles(await api.GetFundRequestsAsync(co, search: "доск")));
        // Lists come in creation order. Offset 0 with limit 2 gives the first two, and offset 2
        // gives the last one.
        Assert.Equal(["Бетон", "Арматура"], Titles(await api.GetFundRequestsAsync(co, offset: 0, limit: 2)));
        Assert.Equal(["Доска"], Titles(await api.GetFundRequestsAsync(co, offset: 2, limit: 2)));
        // All three were created today in UTC, so a range of only today covers them, and a range
        // starting tomorrow is empty.
        Assert.Equal(3, (await api.GetFundRequestsAsync(co, dateFrom: DateTime.UtcNow.Date, dateTo: DateTime.UtcNow.Date)).Count);
        Assert.Empty(await api.GetFundRequestsAsync(co, dateFrom: DateTime.UtcNow.Date.AddDays(1)));
    }

    [Fact]
    public async Task An_update_changes_adds_and_removes_bills()
    {
        var (api, co) = await f.NewCompanyAsync();
        var made = await NewAsync(api, co, "Закупка", Bill(500, "Кирпич"), Bill(120, "Доставка"));

        // A bill with an Id and a new amount is changed, a bill marked IsDeleted is removed, and a
        // bill without an Id is added. Titles left unset on a changed bill are expected to stay as
        // they were.
        await api.UpdateFundRequestAsync(co, made.Id, new FundRequestUpdateDto
        {
            Title = "Закупка 2",
            Bills = [new() { Id = made.Bills[0].Id, Amount = 450 }, new() { Id = made.Bills[1].Id, IsDeleted = true }, new() { Title = "Раствор", Amount = 80 }]
        });
        var read = await api.GetFundRequestAsync(co, made.Id);
        Assert.Equal("Закупка 2", read.Title);
        Assert.Equal([("Кирпич", 450m), ("Раствор", 80m)], read.Bills.Select(b => (b.Title!, b.Amount)));
    }

    [Fact]
    public async Task Delete_removes_one_bill_or_the_whole_request()
    {
        var (api, co) = await f.NewCompanyAsync();
        var made = await NewAsync(api, co, "Закупка", Bill(500), Bill(120));

        // Passing a bill id deletes only that bill. The request stays with its other bill.
        await api.DeleteFundRequestAsync(co, made.Id, made.Bills[0].Id);
        Assert.Equal([made.Bills[1].Id], (await api.GetFundRequestAsync(co, made.Id)).Bills.Select(b => b.Id));

        // Without a bill id the whole request is deleted, and reading it back fails.
        await api.DeleteFundRequestAsync(co, made.Id);
        await Assert.ThrowsAsync<HttpRequestException>(() => api.GetFundRequestAsync(co, made.Id));
    }

    [Fact]
    public async Task Access_is_granted_listed_and_withdrawn()
    {
        var (api, co) = await f.NewCompanyAsync();
        var made = await NewAsync(api, co, "Закупка", Bill(500));
        // The current user is granted access to their own company's request, so the grant needs no
        // second account.
        var me = (await api.GetMeAsync())!.Id;

        Assert.Empty(await api.GetFundRequestAccessAsync(co, made.Id));
        var added = Assert.Single(await api.AddFundRequestAccessAsync(co, made.Id, me));
        // The access entry comes back with the user's display name from the fixture's account.
        Assert.Equal((me, "Петров Иван"), (added.UserId, added.UserName));
        Assert.Single(await api.GetFundRequestAccessAsync(co, made.Id));
        // Withdrawing the only grant returns the remaining list, which is now empty.
        Assert.Empty(await api.DeleteFundRequestAccessAsync(co, made.Id, me));
    }

    [Fact]
    public async Task Uploaded_documents_download_as_the_same_bytes()
    {
        var (api, co) = await f.NewCompanyAsync();
        var made = await NewAsync(api, co, "Закупка", Bill(500));
        var path = Path.Combine(Path.GetTempPath(), $"счет-{Guid.NewGuid():N}.pdf");
        // The bytes include 250 and 0, which no text round trip would keep, so an exact match
        // shows the download returns raw bytes.
        byte[] bytes = [1, 2, 3, 250, 0, 7];
        await File.WriteAllBytesAsync(path, bytes);

        var bill = await api.UploadFundRequestBillDocumentsAsync(co, made.Id, made.Bills[0].Id, [path]);
        // The local file is deleted right after upload. This makes the download test rely on the
        // server copy and makes the later upload of the same path fail.
        File.Delete(path);
        var doc = Assert.Single(bill.Documents);
        // An uploaded bill document is expected to be of kind "invoice" and to keep the local file
        // name.
        Assert.Equal(("invoice", Path.GetFileName(path)), (doc.Kind, doc.FileName));
        Assert.Equal(doc.Id, Assert.Single((await api.GetFundRequestAsync(co, made.Id)).Bills[0].Documents).Id);
        Assert.Equal(bytes, await api.DownloadFundRequestDocumentAsync(co, doc.Id));

        // A blank path fails with ArgumentException and a deleted file with FileNotFoundException,
        // both before any request is sent.
        await Assert.ThrowsAsync<ArgumentException>(() => api.UploadFundRequestBillDocumentsAsync(co, made.Id, bill.Id, [" "]));
        await Assert.ThrowsAsync<FileNotFoundException>(() => api.UploadFundRequestBillDocumentsAsync(co, made.Id, bill.Id, [path]));
    }

    [Fact]
    public async Task Bills_move_through_revision_resubmit_approve_and_reject()
    {
        var (api, co) = await f.NewCompanyAsync();
        var made = await NewAsync(api, co, "Закупка", Bill(500), Bill(120));
        Guid b1 = made.Bills[0].Id, b2 = made.Bills[1].Id;

        var r = await api.SendFundRequestForRevisionAsync(co, made.Id, b1, "Нет счета");
        // Sending a bill for revision stores the reason in RejectComment, the same field a
        // rejection uses.
        Assert.Equal((FundRequestStatus.ForRevision, "Нет счета"), (r.Bills[0].Status, r.Bills[0].RejectComment));
        // Resubmitting returns the bill to Submitted, after which it can be approved.
        Assert.Equal(FundRequestStatus.Submitted, (await api.ResubmitFundRequestAsync(co, made.Id, b1)).Bills[0].Status);
        Assert.Equal(FundRequestStatus.Approved, (await api.ApproveFundRequestAsync(co, made.Id, b1)).Bills[0].Status);
        r = await api.RejectFundRequestAsync(co, made.Id, b2, "Дорого");
        Assert.Equal((FundRequestStatus.Rejected, "Дорого"), (r.Bills[1].Status, r.Bills[1].RejectComment));

        // A rejected bill cannot be approved, and the server's message names the Отклонена status.
        var e = await Assert.ThrowsAsync<HttpRequestException>(() => api.ApproveFundRequestAsync(co, made.Id, b2));
        Assert.Contains("Отклонена", e.Message);
    }

    [Fact]
    public async Task Payments_mark_a_bill_partly_paid_paid_or_deferred_and_show_as_expenses()
    {
        var (api, co) = await f.NewCompanyAsync();
        // The account starts at 1000 so that paid amounts can be seen in its balance at the end.
        var account = await api.CreateAccountAsync(co, new Account { Name = "Касса", CurrentBalance = 1000 });
        var made = await NewAsync(api, co, "Закупка", Bill(500), Bill(120));
        Guid b1 = made.Bills[0].Id, b2 = made.Bills[1].Id;
        var paidAt = new DateTime(2024, 5, 3);
        // Paying a bill that is not yet approved is refused.
        await Assert.ThrowsAsync<HttpRequestException>(() => api.MarkFundRequestBillPaidAsync(co, made.Id, b1, 200, paidAt, account.Id));
        await api.ApproveFundRequestAsync(co, made.Id, b1);
        await api.ApproveFundRequestAsync(co, made.Id, b2);

        var bill = await api.MarkFundRequestBillPaidAsync(co, made.Id, b1, 200, paidAt, account.Id, "аванс");
        // 200 out of 500 leaves the bill PartiallyPaid.
        Assert.Equal((FundRequestStatus.PartiallyPaid, 200m), (bill.Status, bill.PaidAmount));
        bill = await api.MarkFundRequestBillPaidAsync(co, made.Id, b1, 300, paidAt, account.Id);
        // The second 300 completes 500, so the bill becomes Paid. Each payment adds its own
        // expense, two in all.
        Assert.Equal((FundRequestStatus.Paid, 500m, 2), (bill.Status, bill.PaidAmount, bill.Expenses.Count));
        // A deferred payment puts the bill into DeferredPayment with the given date.
        bill = await api.MarkFundRequestBillPaidAsync(co, made.Id, b2, 120, paidAt, account.Id, isDeferredPayment: true, deferredPaymentDate: new DateTime(2024, 6, 1));
        Assert.Equal((FundRequestStatus.DeferredPayment, new DateTime(2024, 6, 1)), (bill.Status, bill.DeferredPaymentDate));

        var expenses = await api.GetExpensesAsync(co);
        // Only the two payments of b1 appear as expenses, so the deferred 120 creates none.
        Assert.Equal([200m, 300m], expenses.Select(x => x.Amount));
        Assert.All(expenses, x => Assert.Equal((b1, account.Id, "paid", paidAt), (x.FundRequestBillId!.Value, x.AccountId, x.PaymentStatus, x.Date)));
        // The balance is 1000 − 200 − 300 = 500. The deferred payment does not reduce it.
        Assert.Equal(500m, Assert.Single(await api.GetAccountsAsync(co)).CurrentBalance);
    }

    [Fact]
    public async Task The_billed_summary_groups_bills_by_estimate_item_and_leaves_out_the_excluded_bill()
    {
        var (api, co) = await f.NewCompanyAsync();
        var (est, bill) = await ProjectAsync(api, co);
        EstimateItem brick = est.Items[0], plaster = est.Items[1];
        var made = await api.CreateFundRequestAsync(co, new FundRequestCreateDto
        {
            CompanyId = co, Type = FundRequestType.Project,
            Bills = [bill(500, [Line(brick, 3, 100), Line(plaster, 5, 40)]), bill(100, [Line(brick, 1, 100)])]
        });
        // Project bills come back with the estimate title, the client's full name and the site
        // name filled in.
        Assert.Equal(("Смета дома", "Сидоров Олег", "Дом"), (made.Bills[0].EstimateTitle, made.Bills[0].ClientName, made.Bills[0].ConstructionObjectName));

        var all = await api.GetEstimateBilledSummaryAsync(co, est.Id);
        // Billed is 500 + 100 = 600. Nothing is paid yet, so TotalPaid is 0.
        Assert.Equal((600m, 0m), (all.TotalBilled, all.TotalPaid));
        // Masonry appears in both bills: 300 + 100 = 400 for a quantity of 3 + 1 = 4, with one
        // detail per bill.
        Assert.Equal((400m, 4m, 2), (all.Items[brick.Id.ToString()].BilledAmount, all.Items[brick.Id.ToString()].BilledQuantity, all.Items[brick.Id.ToString()].Details.Count));
        // Passing bill two's id leaves it out: the total becomes 500, with masonry at 300 and
        // plaster at 200.
        var less = await api.GetEstimateBilledSummaryAsync(co, est.Id, made.Bills[1].Id);
        Assert.Equal((500m, 300m, 200m), (less.TotalBilled, less.Items[brick.Id.ToString()].BilledAmount, less.Items[plaster.Id.ToString()].BilledAmount));
    }

    [Fact]
    public async Task A_bill_read_back_passes_or_fails_the_bill_checks()
    {
        var (api, co) = await f.NewCompanyAsync();
        var (est, bill) = await ProjectAsync(api, co);
        var made = await api.CreateFundRequestAsync(co, new FundRequestCreateDto
        {
            CompanyId = co, Type = FundRequestType.Project,
            Bills = [bill(1000, [Line(est.Items[0], 10, 100)]), bill(1200, [Line(est.Items[0], 12, 100)]), bill(200, [Line(est.Items[1], 5, 40, Guid.Empty)])]
        });
        var read = (await api.GetFundRequestAsync(co, made.Id)).Bills;

        // Each bill is validated on its own against the estimate items. The first is expected to
        // pass with an empty message.
        Assert.Equal((true, ""), BillValidationHelper.ValidateBill(read[0], est.Items));
        // The second bill is expected to fail with a message naming the masonry item, and the
        // third with a message about counterparties.
        Assert.Contains("Кладка", BillValidationHelper.ValidateBill(read[1], est.Items).ErrorMessage);
        Assert.Contains("контрагентов", BillValidationHelper.ValidateBill(read[2], est.Items).ErrorMessage);
    }
}
