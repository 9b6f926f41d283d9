/*
 * Checks SessionState's company switching and clearing without a server. The API client is a
 * DispatchProxy that records each SetCompanyId argument and ignores every other call. Each test
 * gets a fresh session with a user and that proxy set, and collects the CompanyChanged payloads in
 * _events.
 */
using System.Reflection;
using IxneNia.Models.Api;
using IxneNia.Models.Settings;
using IxneNia.Services;
using IxneNia.Shared.Session;

namespace IxneNia.Tests;

public class SessionStateTests
{
    public class Recorder : DispatchProxy
    {
        public List<Guid?> CompanyIds { get; } = new();

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            // Only SetCompanyId is recorded. Any other interface call falls through to the null
            // return.
            if (method!.Name == nameof(IApiClient.SetCompanyId)) CompanyIds.Add((Guid?)args![0]);
            return null;
        }
    }

    readonly SessionState _session = new();
    readonly IApiClient _client = DispatchProxy.Create<IApiClient, Recorder>();
    readonly List<CompanyDto?> _events = new();
    /// <summary>
    /// The proxy object is the Recorder itself, so the interface reference is cast back through
    /// object to read what it recorded.
    /// </summary>
    Recorder Calls => (Recorder)(object)_client;

    public SessionStateTests()
    {
        _session.SetUser(new User(), _client);
        _session.CompanyChanged += (_, c) => _events.Add(c);
    }

    void Pick()
    {
        // Marks all three selections as picked, so a test can see whether a company change clears
        // them.
        _session.SelectedClientId = _session.SelectedConstructionObjectId = _session.SelectedEstimateId = Guid.NewGuid();
        _session.HasUserSelectedClient = _session.HasUserSelectedObject = _session.HasUserSelectedEstimate = true;
    }

    [Fact]
    public void Changing_company_clears_picks_raises_the_event_once_and_tells_the_client()
    {
        var company = new CompanyDto { Id = Guid.NewGuid() };
        Pick();

        _session.SetCompany(company);

        Assert.Null(_session.SelectedClientId ?? _session.SelectedConstructionObjectId ?? _session.SelectedEstimateId);
        Assert.False(_session.HasUserSelectedClient || _session.HasUserSelectedObject || _session.HasUserSelectedEstimate);
        Assert.Equal(new[] { company }, _events);
        Assert.Equal(new Guid?[] { company.Id }, Calls.CompanyIds);
    }

    [Fact]
    public void Setting_the_same_company_again_keeps_picks_and_raises_nothing()
    {
        var id = Guid.NewGuid();
        _session.SetCompany(new CompanyDto { Id = id });
        Pick();

        _session.SetCompany(new CompanyDto { Id = id });

        Assert.NotNull(_session.SelectedEstimateId);
        Assert.True(_session.HasUserSelectedEstimate);
        Assert.Single(_events);
        // The picks and the single event are kept, yet SetCompanyId still reaches the client on
        // the repeated call.
        Assert.Equal(new Guid?[] { id, id }, Calls.CompanyIds);
    }

    [Fact]
    public void Clear_raises_the_event_only_when_a_company_was_set()
    {
        // The constructor set a user but no company, so this Clear raises nothing.
        _session.Clear();
        Assert.Empty(_events);

        _session.SetUser(new User(), _client);
        _session.SetTokens("a", "r");
        _session.SetCompany(new CompanyDto { Id = Guid.NewGuid() });
        _session.Clear();

        // There is one event from SetCompany and one with null from Clear. The client, token and
        // company are all reset.
        Assert.Equal(2, _events.Count);
        Assert.Null(_events[1]);
        Assert.Null(_session.ApiClient ?? (object?)_session.AccessToken ?? _session.CurrentCompany);
    }

    [Fact]
    public void Setting_a_user_without_a_client_keeps_the_client()
    {
        // Leaving out the client argument keeps the one set in the constructor.
        _session.SetUser(new User());
        Assert.Same(_client, _session.ApiClient);
    }
}
