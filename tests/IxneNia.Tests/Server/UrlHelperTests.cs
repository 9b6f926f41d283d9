/*
 * Checks ApiClient's raw request helpers against the in-process server: downloads by path; generic
 * post, put, patch and delete; and the logging callback given to the constructor. Paths work both
 * with and without the leading /api/v1/ prefix.
 */
using IxneNia.Models.Clients;
using IxneNia.Models.Notifications;
using IxneNia.Services;

namespace IxneNia.Tests.Server;

[Collection("server")]
public class UrlHelperTests(ServerFixture f)
{
    [Fact]
    public async Task GetStream_downloads_stored_bytes_by_either_path_form()
    {
        var (api, co) = await f.NewCompanyAsync();
        var t = await api.CreateSupportTicketAsync(co, "Файл", filePaths: [SupportTests.TempFile("a.bin", "содержимое")]);
        var url = t!.Messages[0].Attachments[0].DownloadUrl;

        // The attachment URL starts with /api/v1/. Slicing that prefix off gives the relative
        // form, and both forms must return the same bytes.
        foreach (var u in new[] { url, url["/api/v1/".Length..] })
        {
            using var s = await api.GetStreamAsync(u);
            Assert.Equal("содержимое", await new StreamReader(s!).ReadToEndAsync());
        }
        var (other, _, _) = await SupportTests.NewUserAsync(f);
        // A user from another company is refused the download, and an unknown attachment id is an
        // HTTP error.
        await Assert.ThrowsAsync<PermissionDeniedException>(() => other.GetStreamAsync(url));
        await Assert.ThrowsAsync<HttpRequestException>(() => api.GetStreamAsync($"support/attachments/{Guid.NewGuid()}/download/"));
    }

    [Fact]
    public async Task Post_put_patch_and_delete_reach_the_service()
    {
        var (api, co, _) = await SupportTests.NewUserAsync(f);
        // The bodies are anonymous objects with snake_case property names. The post uses a
        // relative path and the put uses the full /api/v1/ path.
        var made = await api.PostAsync<Client>($"clients/?company_id={co}", new { first_name = "Олег" });
        var put = await api.PutAsync<Client>($"/api/v1/clients/{made!.Id}/?company_id={co}", new { first_name = "Пётр", last_name = "Ильин" });
        Assert.Equal(("Пётр", "Ильин"), (put!.FirstName, (await api.GetClientAsync(co, made.Id))!.LastName));

        var pref = await api.PatchAsync<NotificationPreferenceDto>("notifications/preferences/", new { event_code = "task_assigned", is_enabled = false });
        Assert.False(pref!.IsEnabled);
        Assert.False(Assert.Single(await api.GetNotificationPreferencesAsync(), p => p.EventCode == "task_assigned").IsEnabled);

        await api.DeleteAsync($"clients/{made.Id}/?company_id={co}");
        Assert.Empty(await api.GetClientsAsync(co));
        await Assert.ThrowsAsync<HttpRequestException>(() => api.PostAsync<Client>($"clients/?company_id={co}", new { }));
        // SignInAsync with no arguments signs in the seeded owner, who is not in the new user's
        // company. Deleting that company's client is therefore refused.
        await Assert.ThrowsAsync<PermissionDeniedException>(async () => await (await f.SignInAsync()).DeleteAsync($"clients/{made.Id}/?company_id={co}"));
    }

    [Fact]
    public async Task Every_request_goes_through_the_logging_handler()
    {
        var lines = new List<string>();
        // Each request is reported as a text line through the callback passed as the second
        // argument.
        using var api = new ApiClient(f.BaseUrl, lines.Add);
        // A failed login returns an answer instead of throwing, so no token is set and the next
        // call also gets a 401.
        await api.LoginAsync(ServerFixture.OwnerLogin, "wrong");
        await Assert.ThrowsAsync<HttpRequestException>(() => api.GetCompaniesAsync());

        // Each line starts with the [HTTP] tag, then the status code, the method and the full URL.
        Assert.Collection(lines,
            l => Assert.StartsWith($"[HTTP] 401 POST {f.BaseUrl}/api/v1/auth/login/", l),
            l => Assert.StartsWith($"[HTTP] 401 GET {f.BaseUrl}/api/v1/companies/", l));
    }
}
