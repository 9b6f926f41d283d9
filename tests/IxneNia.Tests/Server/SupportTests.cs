/*
 * Exercises support tickets, training lessons and notifications against the in-process server
 * shared by the "server" collection. Each test works in its own company from
 * ServerFixture.NewCompanyAsync or NewUserAsync, drives the API client end to end and checks what
 * a later read returns. The notification tests use a freshly registered user, so the notification
 * list and preferences are not touched by other tests on the same server. TempFile and
 * NewUserAsync are also reused by UrlHelperTests.
 */
using IxneNia.Models.Api;
using IxneNia.Services;

namespace IxneNia.Tests.Server;

[Collection("server")]
public class SupportTests(ServerFixture f)
{
    /// <summary>A new user (password "pass123"), registered through the client, signed in, in a company of its own.</summary>
    internal static async Task<(ApiClient Api, Guid CompanyId, string UserId)> NewUserAsync(ServerFixture f)
    {
        var (api, _) = await AuthTests.NewUserAsync(f);
        var company = await api.CreateCompanyAsync(new CompanyDto { Name = "Компания пользователя" });
        // The user id is read back through GetMeAsync and returned as a string. The second element
        // of the registration helper's result is discarded.
        return (api, company!.Id, (await api.GetMeAsync())!.Id.ToString());
    }

    internal static string TempFile(string name, string text)
    {
        // Each call makes its own temp subdirectory, so the same file name can be reused across
        // tests without clashing. The file keeps exactly the given name, which the attachment
        // assertions compare against.
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, name);
        File.WriteAllText(path, text);
        return path;
    }

    Task<ApiClient> Admin() => f.SignInAsync(ServerFixture.AdminLogin, ServerFixture.AdminPassword);

    [Fact]
    public async Task Tickets_are_opened_with_and_without_files_listed_and_read()
    {
        var (api, co) = await f.NewCompanyAsync();
        var file = TempFile("скрин.txt", "ошибка 42");
        // The first text becomes the opening message and the second argument is the subject. The
        // list holds paths of files to attach to that first message.
        var t = await api.CreateSupportTicketAsync(co, "Не сохраняется смета", "Смета", [file]);
        var plain = await api.CreateSupportTicketAsync(co, "Как добавить сотрудника?");

        // When the subject is left out, the ticket's subject is its opening text.
        Assert.Equal(("Смета", "open", "Как добавить сотрудника?"), (t!.Subject, t.Status, plain!.Subject));
        var att = Assert.Single(Assert.Single(t.Messages).Attachments);
        // The stored size must equal the on-disk length of the text that TempFile wrote.
        Assert.Equal(("скрин.txt", new FileInfo(file).Length), (att.OriginalName, att.FileSize));
        Assert.Empty(Assert.Single(plain.Messages).Attachments);
        // The list comes back newest first, so the plain ticket, created second, comes before t.
        Assert.Equal([plain.Id, t.Id], (await api.GetSupportTicketsAsync(co)).Select(x => x.Id));
        var read = await api.GetSupportTicketAsync(co, t.Id);
        Assert.Equal(("user", "Не сохраняется смета"), (read!.Messages[0].SenderType, read.Messages[0].Text));
    }

    [Fact]
    public async Task Replies_mark_read_close_and_reopen()
    {
        var (api, co) = await f.NewCompanyAsync();
        var t = await api.CreateSupportTicketAsync(co, "Вопрос");
        var reply = await api.ReplySupportTicketAsync(co, t!.Id, "Уточнение");
        Assert.Equal(("Уточнение", "user"), (reply!.Text, reply.SenderType));

        // The admin's reply is what the unread flag and the last-message preview below are
        // expected to reflect.
        await (await Admin()).ReplyToTicketAsync(t.Id, "Ответ");
        var row = Assert.Single(await api.GetSupportTicketsAsync(co));
        Assert.Equal((true, "Ответ"), (row.HasUnreadMessages, row.LastMessagePreview));
        await api.MarkSupportTicketReadAsync(co, t.Id);
        Assert.False((await api.GetSupportTicketAsync(co, t.Id))!.HasUnreadMessages);

        // Closing sets the resolved status and a close time. After that, replies are refused until
        // the ticket is reopened.
        var closed = await api.CloseSupportTicketAsync(co, t.Id);
        Assert.True(closed!.IsResolvedStatus && closed.ClosedAt != null);
        await Assert.ThrowsAsync<HttpRequestException>(() => api.ReplySupportTicketAsync(co, t.Id, "Ещё"));
        Assert.Equal("open", (await api.ReopenSupportTicketAsync(co, t.Id))!.Status);
        await api.ReplySupportTicketAsync(co, t.Id, "Ещё");
        // Four messages are stored: the opening text, the clarification, the admin answer and the
        // reply after reopening. The refused reply is not stored.
        Assert.Equal(4, (await api.GetSupportTicketAsync(co, t.Id))!.Messages.Count);
    }

    [Fact]
    public async Task Tickets_of_others_are_refused()
    {
        var (api, co) = await f.NewCompanyAsync();
        var t = await api.CreateSupportTicketAsync(co, "Вопрос");
        var (other, otherCo, _) = await NewUserAsync(f);

        // Addressed through the owner's company, the ticket is refused with
        // PermissionDeniedException. Addressed through the outsider's own company, it fails as a
        // plain HTTP error.
        await Assert.ThrowsAsync<PermissionDeniedException>(() => other.GetSupportTicketAsync(co, t!.Id));
        await Assert.ThrowsAsync<HttpRequestException>(() => other.CloseSupportTicketAsync(otherCo, t!.Id));
    }

    [Fact]
    public async Task Training_lessons_carry_links_that_become_players()
    {
        var (api, co) = await f.NewCompanyAsync();
        var lessons = (await api.GetTrainingCategoriesAsync(co)).SelectMany(c => c.Lessons).ToList();
        // Each lesson's VideoUrl is turned into embed info locally by VideoEmbedService. The
        // server supplies only the links.
        var players = lessons.Select(l => new VideoEmbedService().CreateEmbedInfo(l.VideoUrl)).ToList();

        // The seeded lessons are expected in this order, one for each provider.
        Assert.Equal([VideoProvider.YouTube, VideoProvider.Rutube, VideoProvider.Vk], players.Select(p => p.Provider));
        Assert.Equal("https://vk.com/video_ext.php?oid=-22822305&id=456239018", players[2].EmbedUrl);
    }

    [Fact]
    public async Task Support_replies_raise_notifications_read_one_by_one_or_all()
    {
        var (api, co, _) = await NewUserAsync(f);
        var admin = await Admin();
        var t = await api.CreateSupportTicketAsync(co, "Вопрос");
        await admin.ReplyToTicketAsync(t!.Id, "Первый ответ");
        await admin.ReplyToTicketAsync(t.Id, "Второй ответ");

        var list = await api.GetNotificationsAsync();
        // Each admin reply raises its own notification, newest first, so list[0] carries the
        // second answer.
        Assert.Equal(["support_reply", "support_reply"], list.Select(n => n.EventCode));
        Assert.Contains("Второй ответ", list[0].Body);
        Assert.Equal(2, await api.GetUnreadNotificationCountAsync());
        // Marking one notification read lowers the unread count from 2 to 1. Marking all then
        // clears the rest, and an unknown id is an HTTP error.
        await api.MarkNotificationReadAsync(list[0].Id);
        Assert.Equal(1, await api.GetUnreadNotificationCountAsync());
        await api.MarkAllNotificationsReadAsync();
        Assert.All(await api.GetNotificationsAsync(), n => Assert.True(n.IsRead));
        Assert.Equal(0, await api.GetUnreadNotificationCountAsync());
        await Assert.ThrowsAsync<HttpRequestException>(() => api.MarkNotificationReadAsync(Guid.NewGuid().ToString()));
    }

    [Fact]
    public async Task Switched_off_event_raises_no_more_notifications()
    {
        var (api, co, _) = await NewUserAsync(f);
        var t = await api.CreateSupportTicketAsync(co, "Вопрос");
        // A new user starts with every event switched on.
        Assert.All(await api.GetNotificationPreferencesAsync(), p => Assert.True(p.IsEnabled));

        await api.UpdateNotificationPreferenceAsync("support_reply", false);
        // Each preference carries a display title alongside its event code.
        var pref = Assert.Single(await api.GetNotificationPreferencesAsync(), p => p.EventCode == "support_reply");
        Assert.Equal(("Ответ поддержки", false), (pref.Title, pref.IsEnabled));
        await (await Admin()).ReplyToTicketAsync(t!.Id, "Ответ");
        // With the event switched off, the admin reply leaves the list empty. An unknown event
        // code cannot be updated.
        Assert.Empty(await api.GetNotificationsAsync());
        await Assert.ThrowsAsync<HttpRequestException>(() => api.UpdateNotificationPreferenceAsync("no_such_event", false));
    }
}
