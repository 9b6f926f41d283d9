/*
 * Covers client CRUD, construction-site CRUD, client status derived from sites, and how the API
 * client raises server errors. Each test starts from a fresh company, so lists and filters can be
 * asserted exactly.
 */
using IxneNia.Models.Clients;
using IxneNia.Models.Objects;
using IxneNia.Services;

namespace IxneNia.Tests.Server;

[Collection("server")]
public class ClientTests(ServerFixture f)
{
    [Fact]
    public async Task Client_is_created_read_updated_and_deleted()
    {
        var (api, co) = await f.NewCompanyAsync();
        var c = await api.CreateClientAsync(co, new ClientCreateDto { FirstName = "Олег", LastName = "Сидоров", Phone = "+7 900" });

        // Only Email is sent. The read-back shows names and phone from creation kept alongside it.
        await api.UpdateClientAsync(co, c!.Id, new ClientUpdateDto { Email = "o@example.com" });
        var read = await api.GetClientAsync(co, c.Id);
        Assert.Equal(("Олег", "Сидоров", "+7 900", "o@example.com"), (read!.FirstName, read.LastName, read.Phone, read.Email));

        await api.DeleteClientAsync(co, c.Id);
        Assert.Empty(await api.GetClientsAsync(co));
    }

    [Fact]
    public async Task Status_follows_sites_can_be_set_and_filters_the_list()
    {
        var (api, co) = await f.NewCompanyAsync();
        var withSite = await api.CreateClientAsync(co, new ClientCreateDto { FirstName = "А" });
        var bare = await api.CreateClientAsync(co, new ClientCreateDto { FirstName = "Б" });
        // Without an explicit status, a client with a site is listed as Активный and one without
        // as Закрытый.
        await api.CreateConstructionObjectAsync(co, new ConstructionObjectCreateDto { ClientId = withSite!.Id, Name = "Дом" });

        Assert.Equal(withSite.Id, Assert.Single(await api.GetClientsAsync(co, ClientStatus.Активный)).Id);
        Assert.Equal(bare!.Id, Assert.Single(await api.GetClientsAsync(co, ClientStatus.Закрытый)).Id);

        // An explicit status overrides the derived one, so both clients are now listed as
        // Закрытый.
        var set = await api.UpdateClientStatusAsync(co, withSite.Id, ClientStatus.Закрытый);
        Assert.Equal(ClientStatus.Закрытый, set!.Status);
        Assert.Equal(2, (await api.GetClientsAsync(co, ClientStatus.Закрытый)).Count);
    }

    [Fact]
    public async Task Sites_are_listed_by_client_read_updated_and_deleted()
    {
        var (api, co) = await f.NewCompanyAsync();
        var c1 = await api.CreateClientAsync(co, new ClientCreateDto { FirstName = "А" });
        var c2 = await api.CreateClientAsync(co, new ClientCreateDto { FirstName = "Б" });
        var site = await api.CreateConstructionObjectAsync(co, new ConstructionObjectCreateDto { ClientId = c1!.Id, Name = "Дом", Address = "ул. Лесная, 1" });
        await api.CreateConstructionObjectAsync(co, new ConstructionObjectCreateDto { ClientId = c2!.Id, Name = "Баня" });

        // Filtering by client returns only that client's site; without a filter both companies'
        // sites of this company are listed.
        Assert.Equal(site!.Id, Assert.Single(await api.GetConstructionObjectsAsync(co, c1.Id)).Id);
        Assert.Equal(2, (await api.GetConstructionObjectsAsync(co)).Count);

        // The update sends ClientId again together with the new name, and the read-back must keep
        // both.
        await api.UpdateConstructionObjectAsync(co, site.Id, new ConstructionObjectUpdateDto { ClientId = c1.Id, Name = "Дом 2" });
        var read = await api.GetConstructionObjectAsync(co, site.Id);
        Assert.Equal((c1.Id, "Дом 2"), (read!.ClientId, read.Name));

        await api.DeleteConstructionObjectAsync(co, site.Id);
        Assert.Empty(await api.GetConstructionObjectsAsync(co, c1.Id));
    }

    [Fact]
    public async Task Errors_surface_as_exceptions()
    {
        var (api, co) = await f.NewCompanyAsync();
        var other = await f.SignInAsync(ServerFixture.AdminLogin, ServerFixture.AdminPassword);

        // A non-member is refused with PermissionDeniedException. An unknown client surfaces as
        // HttpRequestException whose message contains "NotFound", as does creating a site for an
        // unknown client.
        await Assert.ThrowsAsync<PermissionDeniedException>(() => other.GetClientsAsync(co));
        var e = await Assert.ThrowsAsync<HttpRequestException>(() => api.GetClientAsync(co, Guid.NewGuid()));
        Assert.Contains("NotFound", e.Message);
        await Assert.ThrowsAsync<HttpRequestException>(() => api.CreateConstructionObjectAsync(co, new ConstructionObjectCreateDto { ClientId = Guid.NewGuid(), Name = "Дом" }));
    }
}
