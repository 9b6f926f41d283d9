/*
 * Covers the task module of the in-process server: per-company status choices, tasks whose display
 * names the server resolves, reassignment notices, filtering and ordering, and file storage
 * accounting. Each test works in a fresh company from NewCompanyAsync, signed in as the seeded
 * owner, so task numbers start at one and storage starts empty. A status on a task refers to a
 * choice created earlier in the same company. The server turns that choice into a display name and
 * a colour.
 */
using IxneNia.Models.Api;
using IxneNia.Models.Clients;
using IxneNia.Models.Objects;

namespace IxneNia.Tests.Server;

[Collection("server")]
public class TaskTests(ServerFixture f)
{
    /// <summary>
    /// These are the expected ids of the seeded owner and admin. The creator, performer filter and
    /// reassignment assertions compare against them, so they must match the server's seed.
    /// </summary>
    static readonly Guid Owner = Guid.Parse("6f1c2a40-0000-4000-8000-000000000001"), Admin = Guid.Parse("6f1c2a40-0000-4000-8000-000000000002");

    [Fact]
    public async Task Task_choices_are_created_updated_and_deleted()
    {
        var (api, co) = await f.NewCompanyAsync();
        var c = await api.CreateTaskChoiceAsync(co, new TaskChoiceDto { ChoiceType = "status", Value = "new", Name = "Новая", Color = "#00F" });
        // The returned DTO is edited and sent back whole as the update body.
        c!.Name = "Новая задача";
        await api.UpdateTaskChoiceAsync(co, c.Id, c);
        var read = Assert.Single(await api.GetTaskChoicesAsync(co));
        Assert.Equal((c.Id, "status", "new", "Новая задача", "#00F"), (read.Id, read.ChoiceType, read.Value, read.Name, read.Color));

        await api.DeleteTaskChoiceAsync(co, c.Id);
        Assert.Empty(await api.GetTaskChoicesAsync(co));
        // A choice of type "kind" with no name is rejected as an HTTP error.
        await Assert.ThrowsAsync<HttpRequestException>(() => api.CreateTaskChoiceAsync(co, new TaskChoiceDto { ChoiceType = "kind", Value = "x" }));
    }

    [Fact]
    public async Task Task_is_created_with_names_reassigned_with_a_notice_and_deleted()
    {
        var (api, co) = await f.NewCompanyAsync();
        await api.CreateTaskChoiceAsync(co, new TaskChoiceDto { ChoiceType = "status", Value = "work", Name = "В работе", Color = "#0A0" });
        var client = await api.CreateClientAsync(co, new ClientCreateDto { FirstName = "Олег", LastName = "Сидоров" });
        var site = await api.CreateConstructionObjectAsync(co, new ConstructionObjectCreateDto { ClientId = client!.Id, Name = "Дом" });

        // The performer is the owner, who is also the creator because this client is signed in as
        // the owner.
        var t = await api.CreateTaskAsync(co, new TaskCreateDto
        {
            TaskType = "site", ClientId = client.Id, ConstructionObjectId = site!.Id, Title = "Залить фундамент",
            Status = "work", Priority = "high", DueDate = "2030-05-01", Performer = Owner
        });
        // The number is 1 because the company is new. The client name is last name, then first
        // name. Status and StatusColor come from the "work" choice's name and colour, not the raw
        // value. Performer and creator resolve to the same owner display name.
        Assert.Equal((1, "Сидоров Олег", "Дом", "В работе", "#0A0", "high", "Иван Петров", "Иван Петров", Owner),
            (t!.Number, t.ClientName, t.ObjectName, t.Status, t.StatusColor, t.Priority, t.PerformerName, t.CreatorName, t.CreatorId));

        // The update sends every field. Switching Performer to the admin is what raises the
        // task_assigned notice checked below.
        var update = new TaskUpdateDto { TaskType = "site", ClientId = client.Id, ConstructionObjectId = site.Id, Title = "Залить фундамент", Description = "М300", Status = "work", DueDate = "2030-05-01", Performer = Admin };
        var u = await api.UpdateTaskAsync(co, t.Id, update);
        Assert.Equal(("Залить фундамент", "М300", "Анна Смирнова"), (u!.Title, u.Description, u.PerformerName));
        // The admin's notification list is shared by all tests, so the notice is picked out by
        // this task's id rather than by its position.
        var admin = await f.SignInAsync(ServerFixture.AdminLogin, ServerFixture.AdminPassword);
        var n = Assert.Single(await admin.GetNotificationsAsync(), n => n.ObjectId == t.Id.ToString());
        Assert.Equal(("task_assigned", "Иван Петров", "Сидоров Олег"), (n.EventCode, n.SenderName, n.ClientName));

        // Clearing the performer and due date is allowed and shows the unassigned placeholder.
        // Description survives because the update body still carries it.
        update.Performer = null;
        update.DueDate = null;
        await api.UpdateTaskAsync(co, t.Id, update);
        var read = Assert.Single(await api.GetTasksAsync(co));
        Assert.Equal((null, "Не назначен", null, "М300"), (read.PerformerId, read.PerformerName, read.DueDate, read.Description));
        update.Title = null;
        // A null title is a BadRequest, and the stored title stays unchanged.
        var e = await Assert.ThrowsAsync<HttpRequestException>(() => api.UpdateTaskAsync(co, t.Id, update));
        Assert.Contains("BadRequest", e.Message);
        Assert.Equal("Залить фундамент", Assert.Single(await api.GetTasksAsync(co)).Title);

        await api.DeleteTaskAsync(co, t.Id);
        Assert.Empty(await api.GetTasksAsync(co));
    }

    [Fact]
    public async Task Tasks_are_filtered_searched_and_ordered()
    {
        var (api, co) = await f.NewCompanyAsync();
        var c = await api.CreateClientAsync(co, new ClientCreateDto { FirstName = "А" });
        // The tasks get numbers in creation order: 1 Смета, 2 Замер, 3 Закупка. Only Замер has a
        // client.
        foreach (var (title, status, due) in new[] { ("Смета", "new", "2030-03-01"), ("Замер", "done", "2030-01-01"), ("Закупка", "new", "2030-02-01") })
            await api.CreateTaskAsync(co, new TaskCreateDto { TaskType = "office", Title = title, Status = status, DueDate = due, ClientId = title == "Замер" ? c!.Id : null });

        string Titles(List<TaskDto> l) => string.Join(",", l.Select(t => t.Title));
        // Status "new" keeps Смета and Закупка, and due_date ascending puts 2030-02-01 before
        // 2030-03-01. "-number" then gives 3, 2, 1.
        Assert.Equal("Закупка,Смета", Titles(await api.GetTasksAsync(co, status: "new", ordering: "due_date")));
        Assert.Equal("Закупка,Замер,Смета", Titles(await api.GetTasksAsync(co, ordering: "-number")));
        // The client and creator filters combine. The search "смет" matches "Смета" despite the
        // different case.
        Assert.Equal("Замер", Titles(await api.GetTasksAsync(co, clientId: c!.Id, creatorId: Owner.ToString())));
        Assert.Equal("Смета", Titles(await api.GetTasksAsync(co, type: "office", search: "смет")));
        // No task has a performer, so filtering by the owner as performer returns nothing.
        Assert.Empty(await api.GetTasksAsync(co, performerId: Owner.ToString()));
    }

    [Fact]
    public async Task Task_file_is_uploaded_and_downloads_its_bytes()
    {
        var (api, co) = await f.NewCompanyAsync();
        var t = await api.CreateTaskAsync(co, new TaskCreateDto { TaskType = "office", Title = "Фото" });
        // GetTempFileName creates a uniquely named empty file. The upload keeps that file name.
        var path = Path.GetTempFileName();
        await File.WriteAllBytesAsync(path, [1, 2, 3]);

        var file = await api.UploadTaskFileAsync(co, t!.Id, path);
        Assert.Equal(Path.GetFileName(path), file!.FileName);
        using var s = new MemoryStream();
        await (await api.GetStreamAsync(file.DownloadUrl!))!.CopyToAsync(s);
        Assert.Equal([1, 2, 3], s.ToArray());
        // Storage is tracked per module, and the three uploaded bytes are counted under "tasks".
        // Deleting the task frees them, bringing the company total back to 0.
        var used = Assert.Single((await api.GetCompanyStorageAsync(co))!.ByModule, m => m.UsedBytes > 0);
        Assert.Equal(("tasks", 3L), (used.Module, used.UsedBytes));
        await api.DeleteTaskAsync(co, t.Id);
        Assert.Equal(0, (await api.GetCompanyStorageAsync(co))!.UsedBytes);
        // An upload to an unknown task id and a whitespace-only title are both rejected.
        await Assert.ThrowsAsync<HttpRequestException>(() => api.UploadTaskFileAsync(co, Guid.NewGuid(), path));
        await Assert.ThrowsAsync<HttpRequestException>(() => api.CreateTaskAsync(co, new TaskCreateDto { TaskType = "office", Title = " " }));
    }
}
