/*
 * Covers password and device-token sign-in, registration confirmed by emailed code, password reset
 * and change, version checks, profile updates and session wiring. All of it runs against the
 * shared test server. Mailed codes are read from the fixture's store with LastCode rather than
 * from mail. NewUserAsync is reused by other test classes to get a verified, signed-in user with a
 * unique address.
 */
using IxneNia.Models.Api;
using IxneNia.Models.Settings;
using IxneNia.Services;
using IxneNia.Shared.Session;

namespace IxneNia.Tests.Server;

[Collection("server")]
public class AuthTests(ServerFixture f)
{
    /// <summary>A fresh user, registered and verified with the mailed code, and a client signed in as it.</summary>
    internal static async Task<(ApiClient Api, string Email)> NewUserAsync(ServerFixture f, string password = "pass123")
    {
        var api = new ApiClient(f.BaseUrl);
        var email = $"u{Guid.NewGuid():N}@example.com";
        Assert.True((await api.AppRegisterAsync(new AppRegisterRequest { Email = email, Password = password, FirstName = "Олег" })).Success);
        var answer = await api.VerifyEmailAsync(email, f.Store.LastCode(email)!);
        Assert.True(answer.Success, answer.Error);
        api.SetAccessToken(answer.Tokens!.Access!);
        return (api, email);
    }

    [Fact]
    public async Task Device_token_from_a_password_login_signs_in_again_without_password()
    {
        var api = new ApiClient(f.BaseUrl);
        // Logging in with the device name "pc-1" issues a device token tied to that name.
        var first = await api.LoginAsync(ServerFixture.OwnerLogin, ServerFixture.OwnerPassword, "pc-1");
        Assert.Contains(first.Companies!, c => c.Name == "Демо-стройка" && c.IsAdmin);

        // An empty password plus the device token must sign in. The same token with "pc-2" is
        // refused, so the token only works for the device it was issued to.
        var again = await api.LoginAsync(ServerFixture.OwnerLogin, "", "pc-1", first.Device!.DeviceToken);
        Assert.True(again.Success, again.Error);
        api.SetAccessToken(again.Tokens!.Access!);
        Assert.Equal(ServerFixture.OwnerLogin, (await api.GetMeAsync())!.Email);
        Assert.False((await api.LoginAsync(ServerFixture.OwnerLogin, "", "pc-2", first.Device.DeviceToken)).Success);
    }

    [Theory]
    [InlineData(ServerFixture.OwnerLogin, "wrong")]
    [InlineData("nobody@example.com", ServerFixture.OwnerPassword)]
    public async Task Wrong_credentials_answer_failure_with_a_text(string login, string password)
    {
        var api = new ApiClient(f.BaseUrl);
        foreach (var answer in new[] { await api.LoginAsync(login, password), await api.AppLoginAsync(login, password) })
            Assert.True(!answer.Success && answer.Tokens == null && !string.IsNullOrWhiteSpace(answer.Error));
    }

    [Fact]
    public async Task Registration_is_verified_with_the_mailed_code_then_app_login_works()
    {
        var api = new ApiClient(f.BaseUrl);
        var email = $"r{Guid.NewGuid():N}@example.com";
        Assert.True((await api.AppRegisterAsync(new AppRegisterRequest { Email = email, Password = "p1", FirstName = "Ева" })).Success);
        // An unverified account cannot use app login. A resend succeeds and a wrong code does not
        // verify.
        Assert.False((await api.AppLoginAsync(email, "p1")).Success);
        Assert.True((await api.ResendCodeAsync(email)).Success);
        Assert.False((await api.VerifyEmailAsync(email, "bad")).Success);

        // LastCode is read after the resend, so it is the most recent code mailed.
        var verified = await api.VerifyEmailAsync(email, f.Store.LastCode(email)!);
        Assert.Equal((true, "Ева"), (verified.Success, verified.User!.FirstName));
        var login = await api.AppLoginAsync(email, "p1", "phone-1");
        Assert.True(login.Success && login.Device!.DeviceToken != null);
    }

    [Fact]
    public async Task Password_reset_with_the_mailed_code_lets_only_the_new_password_in()
    {
        var (api, email) = await NewUserAsync(f, "old");
        Assert.True((await api.RequestPasswordResetAsync(email)).Success);
        // A wrong code is rejected. After the right one, only the new password signs in.
        Assert.False((await api.ConfirmPasswordResetAsync(email, "bad", "new")).Success);
        Assert.True((await api.ConfirmPasswordResetAsync(email, f.Store.LastCode(email)!, "new")).Success);
        Assert.False((await api.LoginAsync(email, "old")).Success);
        Assert.True((await api.LoginAsync(email, "new")).Success);
    }

    [Fact]
    public async Task Password_change_is_confirmed_with_the_mailed_code()
    {
        var (api, email) = await NewUserAsync(f, "old");
        // The change is requested by the signed-in client without naming the address, but
        // confirmed with address, code and new password.
        Assert.True((await api.RequestPasswordChangeAsync()).Success);
        Assert.True((await api.ConfirmPasswordChangeAsync(email, f.Store.LastCode(email)!, "new")).Success);
        Assert.True((await api.LoginAsync(email, "new")).Success);
    }

    [Theory]
    [InlineData(null, "1.4.0.exe")]
    [InlineData("android", "1.4.0.apk")]
    public async Task Version_check_answers_the_latest_version_of_the_platform(string? platform, string file)
    {
        var api = new ApiClient(f.BaseUrl);
        // A null platform uses the overload without a platform, which must answer the .exe build;
        // "android" must answer the .apk. Both report 1.4.0 with code 140.
        var v = platform == null ? await api.CheckVersionAsync() : await api.CheckVersionAsync(platform);
        Assert.Equal(("1.4.0", 140), (v!.Version, v.VersionCode));
        Assert.EndsWith(file, v.FileUrl);
    }

    [Fact]
    public async Task Profile_is_updated_and_read_back_and_permissions_listed()
    {
        var (api, email) = await NewUserAsync(f);
        // Only last name and phone are sent; the first name from registration must survive.
        var updated = await api.UpdateMeAsync(lastName: "Кузнецов", phone: "+79990000000");
        Assert.Equal(("Олег", "Кузнецов", "+79990000000"), (updated!.FirstName, updated.LastName, updated.Phone));
        var me = await api.GetMeAsync();
        Assert.Equal((email, "Кузнецов"), (me!.Email, me.LastName));
        // The permission codes must match PermissionsCatalog.All in the same order.
        Assert.Equal(PermissionsCatalog.All, (await api.GetPermissionsAsync()).Select(p => p.Code));
    }

    [Fact]
    public async Task Session_hands_the_real_client_its_company_and_the_calls_are_signed_in()
    {
        var api = new ApiClient(f.BaseUrl);
        var session = new SessionState();
        var login = await api.LoginAsync(ServerFixture.OwnerLogin, ServerFixture.OwnerPassword);
        // The session receives the client along with the user. Once SetCompany runs, calls made
        // without a company id act on the new company: the audit query finds only its creation,
        // and the status shows no subscription.
        session.SetUser(new User { Id = login.User!.Id, Login = login.User.Login! }, api);
        session.SetTokens(login.Tokens!.Access!, login.Tokens.Refresh);
        api.SetAccessToken(session.AccessToken!);
        var company = await api.CreateCompanyAsync(new CompanyDto { Name = "Сессия" });
        session.SetCompany(company);

        var entry = Assert.Single((await api.GetAuditLogsAsync(new AuditLogQuery())).Results);
        Assert.Equal((company!.Id, login.User.Id, "create"), (entry.CompanyId, entry.UserId, entry.Action));
        Assert.False((await api.GetSubscriptionStatusAsync())!.HasActiveSubscription);
    }
}
