// Stand-in of the construction-estimate service's REST API (/api/v1) for the tests and the example.
// All state is in memory (seeded from seed.json) and is gone when the process stops.
using System.Text.Encodings.Web;

namespace ApiServer;

public static class StubServer
{
    /// <summary>Builds the app; it binds where --urls says.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        builder.Services.AddSingleton<Store>();
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping);
        var app = builder.Build();
        var store = app.Services.GetRequiredService<Store>();
        app.UseRouting();
        app.Use(Access.Guard);
        var api = app.MapGroup("/api/v1");
        AuthApi.Map(api, store);
        CompaniesApi.Map(api, store);
        BillingApi.Map(api, store);
        ClientsApi.Map(api, store);
        EstimatesApi.Map(api, store);
        TemplatesApi.Map(api, store);
        HistoryApi.Map(api, store);
        AccountingApi.Map(api, store);
        FundRequestsApi.Map(api, store);
        ReportsApi.Map(api, store);
        CatalogApi.Map(api, store);
        TasksApi.Map(api, store);
        SupportApi.Map(api, store);
        AdminApi.Map(api, store);
        return app;
    }

    public static void Main(string[] args) => Build(args).Run();
}
