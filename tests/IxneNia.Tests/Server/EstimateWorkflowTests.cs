/*
 * Integration tests that walk an estimate through its approval workflow: moving it to work with a
 * signed file, rejecting it or approving it, and then handling the pending edits, documents and
 * item payments that follow. SignedFile writes a small temporary file for each upload. InWorkAsync
 * chains setup, move and approve so that the other tests, including the history tests, can start
 * from an estimate already in work. In that state edits are held as pending changes beside an
 * accounting snapshot until they are accepted or dropped.
 */
using IxneNia.Models.Estimates;
using IxneNia.Services;

namespace IxneNia.Tests.Server;

[Collection("server")]
public class EstimateWorkflowTests(ServerFixture f)
{
    /// <summary>
    /// Each call writes a new file under a fresh GUID name in the temp folder, so parallel or
    /// repeated uploads never collide. The text is what the download test reads back.
    /// </summary>
    static string SignedFile()
    {
        var path = Path.Combine(Path.GetTempPath(), $"signed-{Guid.NewGuid():N}.pdf");
        File.WriteAllText(path, "%PDF signed");
        return path;
    }

    /// <summary>
    /// Approving needs a prior move to work, so the two calls must run in this order. The approve
    /// response is returned as the estimate, and its items still carry the setup figures.
    /// </summary>
    internal static async Task<(ApiClient Api, Guid Co, Estimate E)> InWorkAsync(ServerFixture f)
    {
        var (api, co, _, e) = await EstimateSetup.NewAsync(f);
        await api.MoveEstimateToWorkAsync(co, e.Id, SignedFile());
        return (api, co, (await api.ApproveEstimateWorkAsync(co, e.Id))!);
    }

    [Fact]
    public async Task Move_reject_and_approve_walk_the_statuses_and_leave_comments()
    {
        var (api, co, _, e) = await EstimateSetup.NewAsync(f);
        // These three checks run before the first move. A blank path fails with
        // ArgumentNullException and a missing file with FileNotFoundException, both on the client
        // side. Approving a draft that was never moved is refused by the server.
        await Assert.ThrowsAsync<ArgumentNullException>(() => api.MoveEstimateToWorkAsync(co, e.Id, " "));
        await Assert.ThrowsAsync<FileNotFoundException>(() => api.MoveEstimateToWorkAsync(co, e.Id, "/nonexistent/signed.pdf"));
        await Assert.ThrowsAsync<HttpRequestException>(() => api.ApproveEstimateWorkAsync(co, e.Id));

        var moved = (await api.MoveEstimateToWorkAsync(co, e.Id, SignedFile(), "Подписано"))!;
        // Moving to work sets the status to НаПодтверждении and records that the estimate has a
        // document.
        Assert.Equal((EstimateStatus.НаПодтверждении, true), (moved.Status, moved.HasDocuments));
        var back = (await api.RejectEstimateWorkAsync(co, e.Id, "Уточнить объёмы"))!;
        // Rejecting sends the estimate to НаДоработку and keeps the reason as its revision
        // comment.
        Assert.Equal((EstimateStatus.НаДоработку, "Уточнить объёмы"), (back.Status, back.RevisionComment));
        // The second move carries no comment, which is why only two comments exist at the end.
        await api.MoveEstimateToWorkAsync(co, e.Id, SignedFile());
        var approved = (await api.ApproveEstimateWorkAsync(co, e.Id))!;

        Assert.Equal(EstimateStatus.ВРаботе, (await api.GetEstimateAsync(e.Id, co))!.Status);
        // On approval the accounting snapshot takes the current items, so its ids match the
        // setup's items in order.
        Assert.Equal(e.Items.Select(i => i.Id), approved.AccountingItemsSnapshot.Select(i => i.Id));
        // Comments come back oldest first: the move comment, then the rejection reason.
        Assert.Equal(["Подписано", "Уточнить объёмы"], (await api.GetEstimateCommentsAsync(co, e.Id)).Select(c => c.Text));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task Edits_in_work_wait_as_pending_changes_until_accepted_or_dropped(bool accept)
    {
        var (api, co, e) = await InWorkAsync(f);
        // Stores both ids before the list is edited, because RemoveAt drops item 1 from the local
        // copy.
        var (kept, gone) = (e.Items[0].Id, e.Items[1].Id);
        // Item 0 goes from price 200 to 250, item 1 is removed and a window line is added. That
        // gives one change of each kind.
        e.Items[0].Price = 250;
        e.Items.RemoveAt(1);
        e.Items.Add(new() { Name = "Окно", Unit = "шт", Quantity = 1, Price = 100 });
        // For an estimate in work, the update is not applied straight away. It is expected to be
        // held as pending changes.
        Assert.True((await api.UpdateEstimateAsync(co, e.Id, e)).HasPendingChanges);

        var diff = await api.GetEstimateItemsWithDiffAsync(co, e.Id);
        // The diff lists three items: one added, one modified, one deleted and none unchanged. The
        // deleted item is still listed so it can be shown.
        Assert.Equal((3, 1, 1, 1, 0, true), (diff.Summary.Total, diff.Summary.Added, diff.Summary.Modified, diff.Summary.Deleted, diff.Summary.Unchanged, diff.Summary.HasChanges));
        var changed = diff.Items.Single(i => i.Id == kept);
        // The modified item remembers its price from before the edit, 200, under the key "price".
        Assert.Equal((ItemChangeState.Modified, 200m), (changed.ChangeState, changed.GetOriginalValue<decimal>("price")));
        Assert.True(diff.Items.Single(i => i.Id == gone).IsDeleted);
        var added = diff.Items.Single(i => i.ChangeState == ItemChangeState.Added).Id;
        var pending = (await api.GetEstimateAsync(e.Id, co))!;
        // A plain read already shows the pending items: the kept item at 250 and the new one at
        // 100.
        Assert.Equal([(kept, 250m), (added, 100m)], pending.Items.Select(i => (i.Id, i.Price)));
        // The accounting snapshot still holds the approved items, the kept one and the removed
        // one, until the change is decided.
        Assert.Equal([kept, gone], (await api.GetEstimateAccountingAsync(co, e.Id))!.ItemsSnapshot!.Select(i => i.Id));

        var done = accept ? await api.ApproveEstimateChangesAsync(co, e.Id) : await api.RejectEstimateChangesAsync(co, e.Id);
        Assert.False(done!.HasPendingChanges);
        var read = (await api.GetEstimateAsync(e.Id, co))!;
        Assert.Equal(accept ? ["Кладка", "Окно"] : ["Кладка", "Кирпич"], read.Items.Select(i => i.Name));
        // Accepting gives 10 × 250 = 2500, plus 10 % markup = 2750, plus the 100 window = 2850.
        // Dropping restores the setup total of 5200.
        Assert.Equal(accept ? 2850m : 5200m, read.TotalCostValue);
        Assert.False((await api.GetEstimateItemsWithDiffAsync(co, e.Id)).Summary.HasChanges);
        // Once nothing is pending, a further approval of changes is refused.
        await Assert.ThrowsAsync<HttpRequestException>(() => api.ApproveEstimateChangesAsync(co, e.Id));
    }

    [Fact]
    public async Task Documents_are_uploaded_listed_in_accounting_and_deleted()
    {
        var (api, co, _, e) = await EstimateSetup.NewAsync(f);
        // Uploading a document does not need the estimate to be in work. The same temporary file
        // helper is used here.
        var doc = (await api.UploadEstimateDocumentAsync(co, e.Id, "act", SignedFile()))!;
        Assert.Equal(("act", e.Id), (doc.Type, doc.EstimateId));
        Assert.Equal(doc.Id, Assert.Single(await api.GetEstimateDocumentsAsync(co, e.Id)).Id);
        // The returned FileUrl is fetched through the same client, and the body must match the
        // text SignedFile wrote.
        using (var s = await api.GetStreamAsync(doc.FileUrl))
            Assert.Equal("%PDF signed", await new StreamReader(s!).ReadToEndAsync());
        // The accounting view lists the document by file name, and that name must equal the
        // upload's display name.
        Assert.Equal(doc.DisplayName, Assert.Single((await api.GetEstimateAccountingAsync(co, e.Id))!.Documents).FileName);

        await api.DeleteEstimateDocumentAsync(co, e.Id, doc.Id);
        Assert.Empty(await api.GetEstimateDocumentsAsync(co, e.Id));
        // Unlike estimate deletion, deleting the same document a second time is refused.
        await Assert.ThrowsAsync<HttpRequestException>(() => api.DeleteEstimateDocumentAsync(co, e.Id, doc.Id));
    }

    [Fact]
    public async Task Paying_and_unpaying_move_the_paid_amount_seen_in_accounting()
    {
        var (api, co, e) = await InWorkAsync(f);
        var item = e.Items[0].Id.ToString();
        // Passes a payment date and a comment, which later identify this payment in the accounting
        // list.
        await api.PayEstimateItemAsync(co, e.Id, item, 300, new DateTime(2025, 3, 1), "Аванс");
        // Payments on an item add up: 300 + 200 = 500.
        Assert.Equal(500m, (await api.PayEstimateItemAsync(co, e.Id, item, 200))!.PaidAmount);
        // Unpaying 100 takes the item down to 400. The item id comes back as the same string that
        // was sent.
        var back = (await api.UnpayEstimateItemAsync(co, e.Id, item, 100))!;
        Assert.Equal((item, 400m), (back.ItemId, back.PaidAmount));
        // Unpaying 1000 would go below zero against 400 paid, and is refused.
        await Assert.ThrowsAsync<HttpRequestException>(() => api.UnpayEstimateItemAsync(co, e.Id, item, 1000));

        var acc = (await api.GetEstimateAccountingAsync(co, e.Id))!;
        // Payments leave the status at ВРаботе. Both snapshots hold the estimate's two items.
        Assert.Equal((EstimateStatus.ВРаботе, 2, 2), (acc.Status, acc.AccountingItemsSnapshot!.Count, acc.ItemsSnapshot!.Count));
        // Payments in accounting are expected to sum to 400, the same as the item's net paid
        // amount after the unpay.
        Assert.Equal(400m, acc.Payments.Sum(p => p.Amount));
        Assert.Equal(new DateTime(2025, 3, 1), acc.Payments.Single(p => p.Comment == "Аванс").Date);
    }
}
