using ApiServer;
using IxneNia.Models.Api;
using IxneNia.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace IxneNia.Tests;

/// <summary>Runs the stand-in in-process once for the tests of the "server" collection.</summary>
public sealed class ServerFixture : IAsyncLifetime
{
    public const string OwnerLogin = "owner@example.com";
    public const string OwnerPassword = "owner123";
    public const string AdminLogin = "admin@example.com";
    public const string AdminPassword = "admin123";

    private WebApplication _app = null!;

    /// <summary>Address the stand-in listens on, e.g. http://127.0.0.1:41234.</summary>
    public string BaseUrl { get; private set; } = "";

    /// <summary>The stand-in's state (outbox codes, payments, ...).</summary>
    public Store Store { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        _app = StubServer.Build(["--urls", "http://127.0.0.1:0"]);
        await _app.StartAsync();
        BaseUrl = _app.Urls.First();
        Store = _app.Services.GetRequiredService<Store>();
    }

    public async Task DisposeAsync()
    {
        await _app.StopAsync();
        await _app.DisposeAsync();
    }

    /// <summary>A client signed in as the given user (the seeded owner by default), as a caller of the library does it.</summary>
    public async Task<ApiClient> SignInAsync(string login = OwnerLogin, string password = OwnerPassword)
    {
        var api = new ApiClient(BaseUrl);
        var answer = await api.LoginAsync(login, password);
        Assert.True(answer.Success, answer.Error);
        api.SetAccessToken(answer.Tokens!.Access!);
        return api;
    }

    /// <summary>The seeded owner, signed in, in a new company of its own.</summary>
    public async Task<(ApiClient Api, Guid CompanyId)> NewCompanyAsync(string login = OwnerLogin, string password = OwnerPassword)
    {
        var api = await SignInAsync(login, password);
        var company = await api.CreateCompanyAsync(new CompanyDto { Name = "Компания " + Guid.NewGuid().ToString("N")[..6] });
        api.SetCompanyId(company!.Id);
        return (api, company.Id);
    }
}

[CollectionDefinition("server")]
public sealed class ServerCollection : ICollectionFixture<ServerFixture>;
