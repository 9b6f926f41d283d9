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
        var c = await api.CreateClientAsync(co, new ClientCreateDto { FirstName = "Олег", LastName = "Сидоров" });
        await api.UpdateClientAsync(co, c!.Id, new ClientUpdateDto { Phone = "+7 900" });
        var site = await api.CreateConstructionObjectAsync(co, new ConstructionObjectCreateDto { ClientId = c.Id, Name = "Дом" });
        var est = await api.CreateEstimateAsync(co, new Estimate
        {
            Title = "Фундамент", ConstructionObjectId = site!.Id, Items = [new() { Name = "Бетон", Unit = "м3", Quantity = 2, Price = 500 }]
        });
        var other = await api.CreateClientAsync(co, new ClientCreateDto { FirstName = "Анна" });
        var gone = await api.CreateConstructionObjectAsync(co, new ConstructionObjectCreateDto { ClientId = other!.Id, Name = "Баня" });
        await api.DeleteConstructionObjectAsync(co, gone!.Id);

        var h = await api.GetClientHistoryAsync(co, clientId: c.Id, dateFrom: DateTime.Today.AddDays(-1), dateTo: DateTime.Today.AddDays(1));
        Assert.Equal(["client_create", "client_update", "construction_object_create", "estimate_create"], h.EventTypes);
        Assert.All(h.Events, e => Assert.Equal((c.Id, "Сидоров Олег"), (e.ClientId, e.ClientName)));
        var e = Assert.Single(h.Events, e => e.EventType == "estimate_create");
        Assert.Equal((est!.Id, "Фундамент", site.Id, "Дом", 1000m, "estimate", true), (e.EstimateId, e.EstimateTitle, e.ConstructionObjectId, e.ConstructionObjectName, e.Amount, e.TargetType, e.CanOpen));

        Assert.Single((await api.GetClientHistoryAsync(co, estimateId: est.Id)).Events);
        Assert.Equal(2, (await api.GetClientHistoryAsync(co, constructionObjectId: site.Id)).Events.Count);
        var updates = await api.GetClientHistoryAsync(co, clientId: c.Id, eventType: "client_update");
        Assert.Equal("Изменение клиента", Assert.Single(updates.Events).Title);
        Assert.Equal(4, updates.EventTypes.Count);
        Assert.Empty((await api.GetClientHistoryAsync(co, dateFrom: DateTime.Today.AddDays(2))).Events);
        var deleted = Assert.Single((await api.GetClientHistoryAsync(co, clientId: other.Id, eventType: "construction_object_delete")).Events);
        Assert.Equal(("Баня", false), (deleted.ConstructionObjectName, deleted.CanOpen));

        var html = ClientHistoryTimelineRenderer.RenderDocument(h.Events);
        Assert.Contains($"href=\"app://estimate/{est.Id}\"", html);
        Assert.Contains("Создание клиента", html);
        Assert.Contains("Сумма:", html);
    }
}
