/*
 * Exercises the service-admin API end to end against the shared test server. Each test builds its
 * own users, companies, files and payments through ApiClient, then reads them back through an
 * admin client from the fixture. Because the "server" collection shares one server, totals are
 * checked as deltas against a summary taken before setup. Rows are picked out by id rather than
 * expected alone. One theory checks that a non-admin sign-in is refused on every admin call.
 */
using IxneNia.Services;

namespace IxneNia.Tests.Server;

[Collection("server")]
public class AdminTests(ServerFixture f)
{
    /// <summary>
    /// Signs in again on every call with the seeded admin credentials, so each test gets its own
    /// admin client.
    /// </summary>
    Task<ApiClient> Admin() => f.SignInAsync(ServerFixture.AdminLogin, ServerFixture.AdminPassword);

    /// <summary>
    /// One delegate per admin endpoint. The ids and texts are random or placeholders because the
    /// call must be refused before any lookup could matter.
    /// </summary>
    public static TheoryData<Func<ApiClient, Task>> AdminCalls =>
    [
        a => a.GetGlobalSummaryAsync(), a => a.GetCompaniesAnalyticsAsync(), a => a.GetGlobalTicketsAsync(), a => a.GetTicketMessagesAsync(Guid.NewGuid()),
        a => a.ReplyToTicketAsync(Guid.NewGuid(), "Ответ"), a => a.ToggleTicketStatusAsync(Guid.NewGuid()), a => a.GetSystemErrorsAsync(),
        a => a.GetAdminUsersAsync(), a => a.ResetUserPasswordAsync("x"), a => a.ToggleTestCompanyAsync("x", true)
    ];

    /// <summary>
    /// SignInAsync with no arguments yields a non-admin client. Every call must throw
    /// PermissionDeniedException, not an HTTP error.
    /// </summary>
    [Theory, MemberData(nameof(AdminCalls))]
    public async Task Anyone_but_the_service_admin_is_refused(Func<ApiClient, Task> call)
        => await Assert.ThrowsAsync<PermissionDeniedException>(async () => await call(await f.SignInAsync()));

    /// <summary>
    /// Gives a company with one 5-byte attachment ("12345") and the first plan paid through the
    /// fixture store. Callers can then expect storage up 5 bytes, one more paid subscription, and
    /// MRR up by the plan's PriceTotal.
    /// </summary>
    async Task<(ApiClient Api, Guid CompanyId, decimal Paid)> PaidCompanyWithFileAsync()
    {
        var (api, co, _) = await SupportTests.NewUserAsync(f);
        await api.CreateSupportTicketAsync(co, "Файл", filePaths: [SupportTests.TempFile("a.txt", "12345")]);
        var plan = (await api.GetSubscriptionPlansAsync())[0];
        f.Store.MarkPaymentPaid((await api.CreateSubscriptionAsync(plan.Id, co))!.Data.Payment.PaymentId);
        return (api, co, plan.PriceTotal!.Value);
    }

    [Fact]
    public async Task Summary_counts_users_companies_storage_revenue_and_activity()
    {
        // The default user and the admin sign in before the baseline, so their activity is already
        // in "before" and only the new user adds to the online, DAU and MAU counts.
        await f.SignInAsync();
        var admin = await Admin();
        var before = await admin.GetGlobalSummaryAsync();
        var (_, _, paid) = await PaidCompanyWithFileAsync();
        // Expected deltas: companies +2 (one from the paid company, one from this setup), users
        // +1, one draft estimate adding its TotalCostValue to the estimate sum, and one object new
        // in the last 30 days.
        var (_, _, _, e) = await EstimateSetup.NewAsync(f);
        var after = await admin.GetGlobalSummaryAsync(7);
        // A missing "draft" row counts as 0, so a store with no drafts still compares 0 before
        // with 1 after.
        int Drafts(Models.Admin.GlobalSummaryDto s) => s.EstimatesByStatus.SingleOrDefault(x => x.Status == "draft")?.Count ?? 0;

        Assert.Equal((before!.TotalUsersCount + 1, before.TotalCompaniesCount + 2, before.TotalStorageBytes + 5, before.PaidSubscriptionsCount + 1, before.Mrr + paid),
            (after!.TotalUsersCount, after.TotalCompaniesCount, after.TotalStorageBytes, after.PaidSubscriptionsCount, after.Mrr));
        Assert.Equal((Drafts(before) + 1, before.TotalEstimateSum + e.TotalCostValue, before.NewObjects30dCount + 1),
            (Drafts(after), after.TotalEstimateSum, after.NewObjects30dCount));
        // ARR must be twelve times MRR, and the revenue chart points must sum to MRR. For example,
        // an MRR of 990 requires an ARR of 11880.
        Assert.Equal((after.Mrr * 12, after.Mrr), (after.Arr, after.RevenueChart.Sum(p => p.Value)));
        // The 24-hour error count must equal the full length of the error list.
        Assert.Equal((await admin.GetSystemErrorsAsync())!.Count, after.SystemErrors24h);
        // The new user signed in; both seeded users, registered long ago, were seen.
        Assert.Equal((before.OnlineUsersCount + 1, before.Dau + 1, before.Mau + 1, 100m), (after.OnlineUsersCount, after.Dau, after.Mau, after.Retention30d));
    }

    [Fact]
    public async Task Company_analytics_show_members_storage_plan_and_test_flag()
    {
        var (_, co, _) = await PaidCompanyWithFileAsync();
        var admin = await Admin();

        // Setting the flag answers true and clearing it answers false. An unknown company id
        // surfaces as HttpRequestException.
        Assert.True(await admin.ToggleTestCompanyAsync(co.ToString(), true));
        var a = Assert.Single(await admin.GetCompaniesAnalyticsAsync(), x => x.Id == co.ToString());
        // Expects one member, the 5 attachment bytes, and the paid plan's name with active status
        // and 990 monthly revenue, matching the first seeded plan.
        Assert.Equal((1, 5L, "Старт", "active", 990m, true), (a.MembersCount, a.StorageUsageBytes, a.ActivePlan, a.SubscriptionStatus, a.MonthlyRevenue, a.IsTest));
        Assert.False(await admin.ToggleTestCompanyAsync(co.ToString(), false));
        await Assert.ThrowsAsync<HttpRequestException>(() => admin.ToggleTestCompanyAsync(Guid.NewGuid().ToString(), true));
    }

    [Fact]
    public async Task Admin_reads_tickets_replies_and_toggles_status()
    {
        var (api, co) = await f.NewCompanyAsync();
        var t = await api.CreateSupportTicketAsync(co, "Не грузится отчёт", "Отчёт", [SupportTests.TempFile("log.txt", "trace")]);
        var admin = await Admin();
        // Re-reads the global list on each call because HasNewMessages changes once the admin
        // opens the messages.
        async Task<Models.Admin.AdminSupportTicketDto> Row() => Assert.Single((await admin.GetGlobalTicketsAsync())!, x => x.Id == t!.Id.ToString());

        var row = await Row();
        Assert.Equal(("Отчёт", "open", ServerFixture.OwnerLogin, true, false), (row.Subject, row.StatusKey, row.UserEmail, row.HasNewMessages, row.IsClosed));
        var msg = Assert.Single((await admin.GetTicketMessagesAsync(t!.Id))!);
        Assert.Equal(("Не грузится отчёт", "log.txt"), (msg.Text, Assert.Single(msg.Attachments).OriginalName));
        // Reading the messages as admin clears the new-messages flag for that ticket.
        Assert.False((await Row()).HasNewMessages);

        await admin.ReplyToTicketAsync(t.Id, "Исправили");
        var seen = await api.GetSupportTicketAsync(co, t.Id);
        // The user sees the admin reply as the last message, with sender "support", and the ticket
        // moves to waiting_user.
        Assert.Equal(("Исправили", "support", "waiting_user"), (seen!.Messages[^1].Text, seen.Messages[^1].SenderType, seen.Status));
        // The first toggle answers true and leaves the ticket closed. Toggling again answers
        // false.
        Assert.True(await admin.ToggleTicketStatusAsync(t.Id));
        Assert.Equal("closed", (await api.GetSupportTicketAsync(co, t.Id))!.Status);
        Assert.False(await admin.ToggleTicketStatusAsync(t.Id));
    }

    [Fact]
    public async Task System_errors_are_listed_newest_first()
    {
        // Relies on the shared server having already logged errors, so the list must not be empty.
        var errors = (await (await Admin()).GetSystemErrorsAsync())!;
        Assert.NotEmpty(errors);
        Assert.All(errors, e => Assert.False(string.IsNullOrEmpty(e.Path) || string.IsNullOrEmpty(e.Message)));
        // Comparing id sequences checks the order, not just the set.
        Assert.Equal(errors.OrderByDescending(e => e.CreatedAt).Select(e => e.Id), errors.Select(e => e.Id));
    }

    [Fact]
    public async Task Users_are_listed_and_a_reset_password_signs_in()
    {
        var (_, _, id) = await SupportTests.NewUserAsync(f);
        var admin = await Admin();
        var user = Assert.Single((await admin.GetAdminUsersAsync())!, u => u.Id == id);

        var reset = await admin.ResetUserPasswordAsync(id);
        Assert.Equal(user.Email, reset!.Email);
        await f.SignInAsync(user.Email!, reset.NewPassword!);
        var again = Assert.Single((await admin.GetAdminUsersAsync())!, u => u.Id == id);
        // The first LastLogin must fall in the last minute and be strictly earlier than the one
        // after the reset sign-in. AddTicks(-1) makes the upper bound exclusive.
        Assert.InRange(user.LastLogin!.Value, DateTime.UtcNow.AddMinutes(-1), again.LastLogin!.Value.AddTicks(-1));
        // After the reset the previous password "pass123" no longer signs in.
        Assert.False((await new ApiClient(f.BaseUrl).LoginAsync(user.Email!, "pass123")).Success);
        await Assert.ThrowsAsync<HttpRequestException>(() => admin.ResetUserPasswordAsync(Guid.NewGuid().ToString()));
    }
}
