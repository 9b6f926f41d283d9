using IxneNia.Converters;
using IxneNia.Models.Clients;
using IxneNia.Models.Objects;

namespace IxneNia.Services;

public partial class ApiClient
{
    #region Clients

    public Task<List<Client>> GetClientsAsync(Guid companyId, ClientStatus? status = null)
        => GetListAsync<Client>(AddQuery($"clients/?company_id={companyId}",
            ("status", status.HasValue ? ClientStatusJsonConverter.ToCode(status.Value) : null)));

    public Task<Client?> GetClientAsync(Guid companyId, Guid clientId)
        => GetAsync<Client>($"clients/{clientId}/?company_id={companyId}");

    public Task<Client?> CreateClientAsync(Guid companyId, ClientCreateDto client)
        => PostAsync<Client>($"clients/?company_id={companyId}", client);

    public Task<Client?> UpdateClientAsync(Guid companyId, Guid clientId, ClientUpdateDto client)
        => PatchAsync<Client>($"clients/{clientId}/?company_id={companyId}", client);

    public Task<Client?> UpdateClientStatusAsync(Guid companyId, Guid clientId, ClientStatus status)
        => PatchAsync<Client>($"clients/{clientId}/?company_id={companyId}", new { status });

    public Task DeleteClientAsync(Guid companyId, Guid clientId)
        => DeleteAsync($"clients/{clientId}/?company_id={companyId}");

    #endregion

    #region Construction Objects

    public Task<List<ConstructionObject>> GetConstructionObjectsAsync(Guid companyId, Guid? clientId = null)
        => GetListAsync<ConstructionObject>(AddQuery($"construction-objects/?company_id={companyId}", ("client_id", clientId)));

    public Task<ConstructionObject?> GetConstructionObjectAsync(Guid companyId, Guid objectId)
        => GetAsync<ConstructionObject>($"construction-objects/{objectId}/?company_id={companyId}");

    public Task<ConstructionObject?> CreateConstructionObjectAsync(Guid companyId, ConstructionObjectCreateDto obj)
        => PostAsync<ConstructionObject>($"construction-objects/?company_id={companyId}", obj);

    public Task<ConstructionObject?> UpdateConstructionObjectAsync(Guid companyId, Guid objectId, ConstructionObjectUpdateDto obj)
        => PatchAsync<ConstructionObject>($"construction-objects/{objectId}/?company_id={companyId}", obj);

    public Task DeleteConstructionObjectAsync(Guid companyId, Guid objectId)
        => DeleteAsync($"construction-objects/{objectId}/?company_id={companyId}");

    #endregion
}
