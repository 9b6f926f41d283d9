/*
 * Checks the seeded subscription plans, subscribing and cancelling, and storage add-on payments.
 * Payments stay pending until the test marks them paid through f.Store.MarkPaymentPaid. As a
 * result, one test sees pending states and limits unchanged, and another sees the plan and add-on
 * active.
 */
using IxneNia.Models.Api;

namespace IxneNia.Tests.Server;

[Collection("server")]
public class BillingTests(ServerFixture f)
{
    /// <summary>
    /// 1073741824 bytes is 1 GiB (2^30), the limit of a company with nothing paid.
    /// </summary>
    const long Base = 1073741824;

    [Fact]
    public async Task Plans_come_from_the_seed_and_a_new_company_has_no_paid_plan()
    {
        var (api, co) = await f.NewCompanyAsync();
        var plans = await api.GetSubscriptionPlansAsync(co);
        // The plans must come in this order; a null duration or price maps to 0 for the
        // comparison.
        Assert.Equal([("Старт", 1, 990m), ("Старт", 12, 9480m), ("Профи", 1, 1990m)], plans.Select(p => (p.Name, p.DurationMonths ?? 0, p.PriceTotal ?? 0)));
        var status = await api.GetSubscriptionStatusAsync(co);
        Assert.Equal((false, "no_subscription", (SubscriptionPlanDto?)null), (status!.HasActiveSubscription, status.Status, status.Plan));
    }

    [Fact]
    public async Task Subscribing_answers_a_pending_payment_and_cancelling_ends_it()
    {
        var (api, co) = await f.NewCompanyAsync();
        var plan = (await api.GetSubscriptionPlansAsync(co)).Single(p => p.DurationMonths == 12);
        var made = await api.CreateSubscriptionAsync(plan.Id, co);
        // The 12-month plan answers a 9480 RUB payment and a pending subscription, which does not
        // count as active.
        Assert.Equal((true, 9480m, "RUB", "pending"), (made!.Success, made.Data.Payment.Amount, made.Data.Payment.Currency, made.Data.Subscription.Status));
        Assert.False((await api.GetSubscriptionStatusAsync(co))!.HasActiveSubscription);
        // The user's subscription list must hold only this subscription, both before and after
        // cancelling.
        var listed = Assert.Single((await api.GetSubscriptionsAsync())!);
        Assert.Equal((made.Data.Subscription.Id, "pending", plan.Id), (listed.Id, listed.Status, listed.Plan!.Id));

        Assert.Equal("cancelled", (await api.CancelSubscriptionAsync(listed.Id))!.Subscription!.Status);
        Assert.Equal("cancelled", Assert.Single((await api.GetSubscriptionsAsync())!).Status);
        Assert.False((await api.GetSubscriptionStatusAsync(co))!.HasActiveSubscription);
    }

    [Fact]
    public async Task Storage_addon_payment_is_pending_and_leaves_the_limit()
    {
        var (api, co) = await f.NewCompanyAsync();
        var pay = await api.CreateStorageAddonPaymentAsync(co, "storage_10gb");
        // The storage_10gb add-on costs 290. While its payment is pending, the limit stays at the
        // base and no package is listed.
        Assert.Equal((true, 290m), (pay!.Success, pay.Payment!.Amount));
        var s = await api.GetCompanyStorageAsync(co);
        Assert.Equal((Base, 0L), (s!.LimitBytes, s.AddonLimitBytes));
        Assert.Empty(s.AddonPackages);
        // An unknown add-on code is refused with HttpRequestException.
        await Assert.ThrowsAsync<HttpRequestException>(() => api.CreateStorageAddonPaymentAsync(co, "storage_1pb"));
    }

    [Fact]
    public async Task Payments_marked_paid_by_the_test_turn_the_plan_and_addon_on()
    {
        var (api, co) = await f.NewCompanyAsync();
        var plan = (await api.GetSubscriptionPlansAsync(co)).Single(p => p.Name == "Профи");
        Assert.True(f.Store.MarkPaymentPaid((await api.CreateSubscriptionAsync(plan.Id, co))!.Data.Payment.PaymentId));
        Assert.True(f.Store.MarkPaymentPaid((await api.CreateStorageAddonPaymentAsync(co, "storage_10gb"))!.Payment!.PaymentId));

        var status = await api.GetSubscriptionStatusAsync(co);
        Assert.Equal((true, "active", plan.Id), (status!.HasActiveSubscription, status.Status, status.Plan!.Id));
        Assert.True((await api.GetCompanyAsync(co))!.HasActiveSubscription);
        var s = await api.GetCompanyStorageAsync(co);
        // With the paid plan the base limit is 21474836480 bytes (20 GiB). The paid add-on
        // contributes 10737418240 bytes (10 GiB).
        Assert.Equal((21474836480L, 10737418240L, "storage_10gb"), (s!.BaseLimitBytes, s.AddonLimitBytes, Assert.Single(s.AddonPackages).Code));
    }
}
