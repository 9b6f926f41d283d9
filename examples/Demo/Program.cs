// The library's one short example: signs in to the service (or its stand-in), creates a client, a site and an
// estimate with two items, reads the estimate back and prints it.
// Usage: dotnet run --project examples/Demo -- http://127.0.0.1:5080 [login] [password]
using IxneNia.Models.Api;
using IxneNia.Models.Clients;
using IxneNia.Models.Estimates;
using IxneNia.Models.Objects;
using IxneNia.Services;

var baseUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:5080";
var login = args.Length > 1 ? args[1] : "owner@example.com";
var password = args.Length > 2 ? args[2] : "owner123";

using var api = new ApiClient(baseUrl);
var signIn = await api.LoginAsync(login, password);
if (!signIn.Success)
{
    Console.WriteLine($"Вход не выполнен: {signIn.Error}");
    return 1;
}
api.SetAccessToken(signIn.Tokens!.Access!);

var company = signIn.Companies?.FirstOrDefault() ?? await api.CreateCompanyAsync(new CompanyDto { Name = "Демо-компания" });
var companyId = company!.Id;
api.SetCompanyId(companyId);

var client = await api.CreateClientAsync(companyId, new ClientCreateDto { FirstName = "Сергей", LastName = "Иванов", Phone = "+7 900 000-00-00" });
var site = await api.CreateConstructionObjectAsync(companyId, new ConstructionObjectCreateDto { ClientId = client!.Id, Name = "Дом в Сосновке", Address = "Сосновка, ул. Лесная, 5" });

var draft = new Estimate { Title = "Фундамент", ConstructionObjectId = site!.Id, CompanyId = companyId };
draft.Items.Add(new EstimateItem { Name = "Бетон B25", Unit = "м3", Quantity = 12, Price = 6500, MarkupPercent = 10 });
draft.Items.Add(new EstimateItem { Name = "Арматура A500", Unit = "т", Quantity = 1.2m, Price = 72000 });
var created = await api.CreateEstimateAsync(companyId, draft);

var estimate = await api.GetEstimateAsync(created!.Id, companyId);
Console.WriteLine($"Клиент: {client.FirstName} {client.LastName}, объект: {site.Name}");
Console.WriteLine($"Смета: {estimate!.Title}");
Console.WriteLine($"Статус: {estimate.Status}");
Console.WriteLine($"Позиций: {estimate.Items.Count}");
Console.WriteLine($"Итого: {estimate.TotalCost:N2}");
return 0;
