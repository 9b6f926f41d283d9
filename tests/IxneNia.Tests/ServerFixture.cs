using ApiServer;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace IxneNia.Tests;

/// <summary>Runs the stand-in in-process once for the tests of the "server" collection.</summary>
public sealed class ServerFixture : IAsyncLifetime
{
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
}

[CollectionDefinition("server")]
public sealed class ServerCollection : ICollectionFixture<ServerFixture>;
