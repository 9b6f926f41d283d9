/*
 * Covers the company lifecycle, storage accounting by module, inviting members and assigning
 * roles, plain and heavy member removal, the audit log with its filters and paging, and refusals
 * without a token or membership. JoinAsync gets a verified user from AuthTests.NewUserAsync, then
 * has the admin invite and confirm it with the code read through LastCode. The member it returns
 * drives the role, removal and audit tests.
 */
using IxneNia.Models.Api;
using IxneNia.Models.Settings;
using IxneNia.Services;

namespace IxneNia.Tests.Server;

[Collection("server")]
public class CompanyTests(ServerFixture f)
{
    /// <summary>A fresh user invited into the company and confirmed with the mailed code.</summary>
    async Task<(ApiClient Api, CompanyMemberDto Member)> JoinAsync(ApiClient admin, Guid co)
    {
        var (api, email) = await AuthTests.NewUserAsync(f);
        await admin.InviteByEmailAsync(co, email, "Олег", "Сидоров", "+79991112233");
        return (api, (await admin.ConfirmEmailInviteAsync(co, email, f.Store.LastCode(email)!))!);
    }

    [Fact]
    public async Task Company_is_created_with_its_creator_as_admin_then_updated_and_deleted()
    {
        var (api, co) = await f.NewCompanyAsync();
        var read = await api.GetCompanyAsync(co);
        // The creator is admin, holds the DeleteCompany permission, and the new company has no
        // subscription.
        Assert.True(read!.IsAdmin && !read.HasActiveSubscription && read.Permissions.Contains(PermissionsCatalog.DeleteCompany));
        var member = Assert.Single(await api.GetCompanyMembersAsync(co));
        Assert.Equal((ServerFixture.OwnerLogin, true), (member.UserLogin, member.IsAdmin));

        await api.UpdateCompanyAsync(co, new CompanyDto { Name = "ООО Ромашка", INN = "7701234567" });
        Assert.Contains(await api.GetCompaniesAsync(), c => c.Id == co && c.Name == "ООО Ромашка" && c.INN == "7701234567");

        await api.DeleteCompanyAsync(co);
        Assert.DoesNotContain(await api.GetCompaniesAsync(), c => c.Id == co);
    }

    [Fact]
    public async Task Storage_counts_the_company_files_against_the_base_limit()
    {
        var (api, co) = await f.NewCompanyAsync();
        // The 150 Cyrillic characters count as 300 bytes, since each is two bytes in UTF-8.
        // Support therefore holds 400 bytes in 2 files and tasks 200 bytes in 1, for 600 used and
        // 1073741824 − 600 available.
        await api.CreateSupportTicketAsync(co, "Смета и акт", null,
            [SupportTests.TempFile("smeta.txt", new string('с', 150)), SupportTests.TempFile("act.txt", new string('a', 100))]);
        var task = await api.CreateTaskAsync(co, new TaskCreateDto { TaskType = "office", Title = "Фото" });
        await api.UploadTaskFileAsync(co, task!.Id, SupportTests.TempFile("foto.txt", new string('f', 200)));

        var s = await api.GetCompanyStorageAsync(co);
        Assert.Equal((600L, 1073741824L, 1073741824L - 600, 3, true), (s!.UsedBytes, s.LimitBytes, s.AvailableBytes, s.FilesCount, s.CanUpload));
        Assert.Equal([("support", 400L, 2), ("tasks", 200L, 1)], s.ByModule.Select(m => (m.Module, m.UsedBytes, m.FilesCount)));
    }

    [Fact]
    public async Task Invited_user_joins_with_the_mailed_code_gets_a_role_and_is_removed()
    {
        var (api, co) = await f.NewCompanyAsync();
        var (guest, joined) = await JoinAsync(api, co);
        // The member record carries the guest's address and is not admin.
        Assert.Equal(((await guest.GetMeAsync())!.Email, false), (joined.UserEmail, joined.IsAdmin));

        var foreman = (await api.GetCompanyRolesAsync(co)).Single(r => r.Name == "Прораб");
        // The guest lacks the right to assign roles, but the company admin can.
        await Assert.ThrowsAsync<PermissionDeniedException>(() => guest.SetMemberRoleAsync(co, joined.Id, foreman.Id));
        await api.SetMemberRoleAsync(co, joined.Id, foreman.Id);
        var read = (await api.GetCompanyMembersAsync(co)).Single(m => m.Id == joined.Id);
        Assert.Equal((foreman.Id, "Прораб"), (read.RoleId, read.RoleName));
        var seen = (await guest.GetCompaniesAsync()).Single(c => c.Id == co);
        Assert.Equal("Прораб", seen.UserRoleName);
        // The role's permissions must carry through to what the member sees in its own company
        // list.
        Assert.Equal(foreman.Permissions, seen.Permissions);

        await api.RemoveCompanyMemberAsync(co, joined.Id);
        Assert.Single(await api.GetCompanyMembersAsync(co));
        // Once removed, the former member is refused access to the company.
        await Assert.ThrowsAsync<PermissionDeniedException>(() => guest.GetCompanyAsync(co));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task Heavy_removal_also_takes_the_members_task_assignments(bool heavy)
    {
        var (api, co) = await f.NewCompanyAsync();
        var (_, m) = await JoinAsync(api, co);
        await api.CreateTaskAsync(co, new TaskCreateDto { TaskType = "task", Title = "Залить фундамент", Performer = m.UserId });

        // Plain removal leaves the member as the task performer; heavy removal clears the
        // performer to null.
        await (heavy ? api.RemoveCompanyMemberHeavyAsync(co, m.Id) : api.RemoveCompanyMemberAsync(co, m.Id));
        Assert.DoesNotContain(await api.GetCompanyMembersAsync(co), x => x.Id == m.Id);
        Assert.Equal(heavy ? null : m.UserId, Assert.Single(await api.GetTasksAsync(co)).PerformerId);
    }

    [Fact]
    public async Task Audit_log_shows_company_and_member_writes_with_filters_and_pages()
    {
        var (api, co) = await f.NewCompanyAsync();
        await api.UpdateCompanyAsync(co, new CompanyDto { Name = "Новое имя" });
        var (_, m) = await JoinAsync(api, co);

        var all = (await api.GetAuditLogsAsync(new AuditLogQuery { CompanyId = co })).Results;
        // Newest first: the member creation, then the rename, then the company creation.
        Assert.Equal([("members", "create"), ("companies", "update"), ("companies", "create")], all.Select(e => (e.Section, e.Action)));
        // The entry carries display labels, the seeded owner's display name as the acting user,
        // and the new name as the object label.
        Assert.Equal(("Компании", "Изменение", "Иван Петров", "Новое имя"), (all[1].SectionDisplay, all[1].ActionDisplay, all[1].UserName, all[1].ObjectLabel));
        Assert.Equal("Новое имя", all[1].Changes["name"].New?.ToString());

        // In the "companies" section, Offset 1 and Limit 1 give a total count of 2 and a page
        // holding the older create entry. Next is null because no further page exists.
        var page = await api.GetAuditLogsAsync(new AuditLogQuery { CompanyId = co, Section = "companies", Offset = 1, Limit = 1 });
        Assert.Equal((2, "create", (string?)null), (page.Count, Assert.Single(page.Results).Action, page.Next));
        Assert.Single((await api.GetAuditLogsAsync(new AuditLogQuery { CompanyId = co, Action = "update" })).Results);
        // The new member made no audited writes, and a DateFrom one day ahead matches nothing.
        Assert.Empty((await api.GetAuditLogsAsync(new AuditLogQuery { CompanyId = co, UserId = m.UserId })).Results);
        Assert.Empty((await api.GetAuditLogsAsync(new AuditLogQuery { CompanyId = co, DateFrom = DateTime.UtcNow.AddDays(1) })).Results);
        Assert.Contains(await api.GetAuditSectionsAsync(co), s => (s.Value, s.Label) == ("members", "Сотрудники"));
    }

    [Fact]
    public async Task Calls_without_a_token_fail_and_non_members_are_denied()
    {
        var (_, co) = await f.NewCompanyAsync();
        // A client without a token fails with an "Unauthorized" HttpRequestException. The
        // signed-in non-member is instead refused with PermissionDeniedException for members and
        // audit.
        var ex = await Assert.ThrowsAsync<HttpRequestException>(() => new ApiClient(f.BaseUrl).GetCompaniesAsync());
        Assert.Contains("Unauthorized", ex.Message);
        var stranger = await f.SignInAsync(ServerFixture.AdminLogin, ServerFixture.AdminPassword);
        await Assert.ThrowsAsync<PermissionDeniedException>(() => stranger.GetCompanyMembersAsync(co));
        await Assert.ThrowsAsync<PermissionDeniedException>(() => stranger.GetAuditLogsAsync(new AuditLogQuery { CompanyId = co }));
    }
}
