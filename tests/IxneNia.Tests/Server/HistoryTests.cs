/*
 * Integration tests for the client history feed, which gathers events on clients, sites,
 * estimates, bills and payments. The feed can be filtered by client, site, estimate, event type
 * and date range. The first test builds a client, site and estimate, plus a second client whose
 * site is deleted. It then checks the filters and the HTML rendered by
 * ClientHistoryTimelineRenderer. The second test starts from an estimate in work and checks the
 * target type, amount, colour and link that each event kind gets.
 */
using IxneNia.Models.Accounting;
using IxneNia.Models.Clients;
using IxneNia.Models.Estimates;
using IxneNia.Models.Objects;
using IxneNia.Shared.History;

namespace IxneNia.Tests.Server;

[Collection("server")]
public class HistoryTests(ServerFixture f)
{
    [Fact]
    public async Task History_lists_client_site_and_estimate_events_by_filter_and_renders_them()
    {
        var (api, co) = await f.NewCompanyAsync();
        // The phone update below gives a second client event, so four event types are expected for
        // this client.
        var c = await api.CreateClientAsync(co, new ClientCreateDto { FirstName = "Олег", LastName = "Сидоров" });
        await api.UpdateClientAsync(co, c!.Id, new ClientUpdateDto { Phone = "+7 900" });
        var site = await api.CreateConstructionObjectAsync(co, new ConstructionObjectCreateDto { ClientId = c.Id, Name = "Дом" });
        var est = await api.CreateEstimateAsync(co, new Estimate
        {
            Title = "Фундамент", ConstructionObjectId = site!.Id, Items = [new() { Name = "Бетон", Unit = "м3", Quantity = 2, Price = 500 }]
        });
        // A second client with a deleted site provides the construction_object_delete event. It
        // must not show under the first client's filter.
        var other = await api.CreateClientAsync(co, new ClientCreateDto { FirstName = "Анна" });
        var gone = await api.CreateConstructionObjectAsync(co, new ConstructionObjectCreateDto { ClientId = other!.Id, Name = "Баня" });
        await api.DeleteConstructionObjectAsync(co, gone!.Id);

        // A range of yesterday to tomorrow takes in everything made during the test.
        var h = await api.GetClientHistoryAsync(co, clientId: c.Id, dateFrom: DateTime.Today.AddDays(-1), dateTo: DateTime.Today.AddDays(1));
        Assert.Equal(["client_create", "client_update", "construction_object_create", "estimate_create"], h.EventTypes);
        Assert.All(h.Events, e => Assert.Equal((c.Id, "Сидоров Олег"), (e.ClientId, e.ClientName)));
        var e = Assert.Single(h.Events, e => e.EventType == "estimate_create");
        // The estimate event's amount is 2 × 500 = 1000. It links to the estimate, which still
        // exists, so CanOpen is true.
        Assert.Equal((est!.Id, "Фундамент", site.Id, "Дом", 1000m, "estimate", true), (e.EstimateId, e.EstimateTitle, e.ConstructionObjectId, e.ConstructionObjectName, e.Amount, e.TargetType, e.CanOpen));

        Assert.Single((await api.GetClientHistoryAsync(co, estimateId: est.Id)).Events);
        // Filtering by site leaves two events: the site's creation and the estimate's creation.
        Assert.Equal(2, (await api.GetClientHistoryAsync(co, constructionObjectId: site.Id)).Events.Count);
        var updates = await api.GetClientHistoryAsync(co, clientId: c.Id, eventType: "client_update");
        Assert.Equal("Изменение клиента", Assert.Single(updates.Events).Title);
        // EventTypes still lists all four types when an event-type filter narrows the events, so
        // it reflects the other filters only.
        Assert.Equal(4, updates.EventTypes.Count);
        // A range starting the day after tomorrow leaves out everything.
        Assert.Empty((await api.GetClientHistoryAsync(co, dateFrom: DateTime.Today.AddDays(2))).Events);
        var deleted = Assert.Single((await api.GetClientHistoryAsync(co, clientId: other.Id, eventType: "construction_object_delete")).Events);
        // The deleted site keeps its name in the event but can no longer be opened.
        Assert.Equal(("Баня", false), (deleted.ConstructionObjectName, deleted.CanOpen));

        var html = ClientHistoryTimelineRenderer.RenderDocument(h.Events);
        Assert.Contains($"href=\"app://estimate/{est.Id}\"", html);
        Assert.Contains("Создание клиента", html);
        Assert.Contains("Сумма:", html);
    }

    [Fact]
    public async Task History_gives_status_changes_bills_and_payments_their_own_amounts_colours_and_links()
    {
        // Starts from the estimate already in work from the workflow tests, whose total is 5200.
        var (api, co, e) = await EstimateWorkflowTests.InWorkAsync(f);
        var site = (await api.GetConstructionObjectAsync(co, e.ConstructionObjectId))!;
        await api.PayEstimateItemAsync(co, e.Id, e.Items[0].Id.ToString(), 600);
        var account = await api.CreateAccountAsync(co, new Account { Name = "Касса", CurrentBalance = 1000 });
        // The bill line is 30 × 30 = 900 against the estimate's second item. Its counterparty is a
        // random id.
        var line = new FundRequestBillItemDto { EstimateItemId = e.Items[1].Id, Name = "Кирпич", Quantity = 30, Price = 30, Amount = 900, CounterpartyId = Guid.NewGuid() };
        var req = await api.CreateFundRequestAsync(co, new FundRequestCreateDto { CompanyId = co, Type = FundRequestType.Project,
            Bills = [new() { Title = "Кирпич", Amount = 900, ClientId = site.ClientId, ConstructionObjectId = site.Id, EstimateId = e.Id, EstimateItems = [line] }] });
        // An operational request with no client or site. The company-wide bill_create filter below
        // still finds a single event, so this one does not appear in the history.
        await api.CreateFundRequestAsync(co, new FundRequestCreateDto { CompanyId = co, Title = "Офис", Bills = [new() { Title = "Бумага", Amount = 50 }] });
        var bill = req.Bills[0].Id;
        await api.ApproveFundRequestAsync(co, req.Id, bill);
        // Pays 400 of the approved 900 bill. The bill_pay event carries that 400 and not the bill
        // total.
        await api.MarkFundRequestBillPaidAsync(co, req.Id, bill, 400, DateTime.Today, account.Id);

        var h = await api.GetClientHistoryAsync(co, clientId: site.ClientId);
        (string, decimal?, string) Of(string type) => h.Events.Where(x => x.EventType == type).Select(x => (x.TargetType, x.Amount, x.Color)).Single();
        // Site events carry no amount. Estimate events carry the 5200 total, and the item payment
        // carries its own 600.
        Assert.Equal(("construction_object", null, "#119da4"), Of("construction_object_create"));
        Assert.Equal(("estimate", 5200m, "#7c3aed"), Of("estimate_create"));
        Assert.Equal(("estimate", 5200m, "#16a34a"), Of("estimate_approve_work"));
        Assert.Equal(("estimate", 600m, "#27ae60"), Of("estimate_pay_item"));
        // The bill's create and approve events both show the full 900 and share a colour. The
        // payment event shares its colour with the estimate item payment.
        Assert.Equal(("bill", 900m, "#f97316"), Of("bill_create"));
        Assert.Equal(("bill", 900m, "#f97316"), Of("bill_approve"));
        Assert.Equal(("bill", 400m, "#27ae60"), Of("bill_pay"));

        // Filtering by estimate finds the bill payment because the bill is tied to that estimate.
        // Its description is the bill's title.
        var paid = Assert.Single((await api.GetClientHistoryAsync(co, estimateId: e.Id, eventType: "bill_pay")).Events);
        Assert.Equal((req.Id, bill, site.Id, "Кирпич", true), (paid.FundRequestId, paid.FundRequestBillId, paid.ConstructionObjectId, paid.Description, paid.CanOpen));
        Assert.Single((await api.GetClientHistoryAsync(co, eventType: "bill_create")).Events);
        // Bill events link by both request id and bill id.
        Assert.Contains($"href=\"app://bill/{req.Id}/{bill}\"", ClientHistoryTimelineRenderer.RenderDocument(h.Events));
    }
}
