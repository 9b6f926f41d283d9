using System.Text.RegularExpressions;
using IxneNia.Models.History;
using O = IxneNia.Shared.History.ClientHistoryTimelineRenderOptions;
using R = IxneNia.Shared.History.ClientHistoryTimelineRenderer;

namespace IxneNia.Tests;

public class TimelineRendererTests
{
    static readonly Guid Id1 = Guid.NewGuid(), Id2 = Guid.NewGuid();

    /// <summary>
    /// Builds a one-event array so calls can be spread together into one list. The event is an
    /// estimate with id Id1, dated 09:00 UTC on the given day of March 2025.
    /// </summary>
    static ClientHistoryEvent[] Ev(string title, int day = 1, bool canOpen = true) => new ClientHistoryEvent[]
    {
        new() { Title = title, OccurredAt = new DateTime(2025, 3, day, 9, 0, 0, DateTimeKind.Utc), TargetType = "estimate", CanOpen = canOpen, EstimateId = Id1 }
    };

    [Fact]
    public void Document_is_a_full_page_with_header_back_link_and_encoded_events()
    {
        var html = R.RenderDocument(Ev("<b>Смета</b>"));

        Assert.StartsWith("<!DOCTYPE html>", html);
        Assert.Contains("<h1>История клиента</h1>", html);
        Assert.Contains("<a class=\"cht-back\" href=\"app://client/\">", html);
        // The title is HTML-encoded, so the raw tag must not appear anywhere.
        Assert.Contains("&lt;b&gt;Смета&lt;/b&gt;", html);
        Assert.DoesNotContain("<b>Смета", html);
        Assert.Contains($"<a href=\"app://estimate/{Id1}\" class=\"cht-event cht-top cht-clickable\"", html);
    }

    [Fact]
    public void Content_is_a_fragment_with_style_and_no_header()
    {
        var html = R.RenderContent(Ev("Смета"));

        Assert.StartsWith("<style>", html);
        Assert.DoesNotContain("class=\"cht-head\"", html);
        Assert.Contains($"href=\"/estimates/{Id1}\"", html);
    }

    [Fact]
    public void Document_and_content_keep_their_shape_with_either_preset()
    {
        var doc = R.RenderDocument(Ev("A"), O.ForWeb());
        var frag = R.RenderContent(Ev("A"), O.ForMaui());

        // Passing a preset changes the header: a document rendered with ForWeb has none, while a
        // fragment rendered with ForMaui has one.
        Assert.StartsWith("<!DOCTYPE html>", doc);
        Assert.DoesNotContain("class=\"cht-head\"", doc);
        Assert.StartsWith("<style>", frag);
        Assert.Contains("class=\"cht-head\"", frag);
    }

    [Fact]
    public void Error_page_is_a_full_page_with_the_message_encoded()
    {
        var html = R.RenderErrorDocument("<script>x</script>");

        Assert.StartsWith("<!DOCTYPE html>", html);
        Assert.Contains("Не удалось загрузить историю: &lt;script&gt;x&lt;/script&gt;", html);
    }

    [Fact]
    public void Empty_history_shows_the_empty_note_in_both_forms()
    {
        // An empty event list gives the empty note and no event element in either form.
        foreach (var html in new[] { R.RenderDocument([]), R.RenderContent([]) })
        {
            Assert.Contains("История по выбранным фильтрам пока пустая", html);
            Assert.DoesNotContain("class=\"cht-event ", html);
        }
    }

    [Fact]
    public void Events_are_drawn_in_time_order_and_an_unlinked_one_is_a_locked_div()
    {
        // Second is passed first but dated later, so it is drawn after First. Being unopenable, it
        // becomes a locked div instead of a link, and dates are shown as dd.MM.yyyy.
        var html = R.RenderContent([.. Ev("Second", 5, false), .. Ev("First")]);

        Assert.True(html.IndexOf(">First<") < html.IndexOf(">Second<"));
        Assert.Contains("<div class=\"cht-event cht-bottom cht-locked\"", html);
        Assert.Contains("01.03.2025", html);
    }

    [Fact]
    public void A_farther_lane_clears_the_whole_stack_of_the_nearer_one()
    {
        var html = R.RenderContent([.. Ev("A1"), .. Ev("A2"), .. Ev("A3"), .. Ev("B", 2), .. Ev("C", 3), .. Ev("D", 30)]);
        // Captures each event's --y offset in pixels, keyed by its title. The offset comes from
        // the style that comes before the icon and title spans.
        var y = Regex.Matches(html, @"--y:(\d+)px;[^>]*>\s*<span class=""cht-event-icon"">[^<]*</span>\s*<span class=""cht-event-title"">(\w+)<")
            .ToDictionary(m => m.Groups[2].Value, m => int.Parse(m.Groups[1].Value));

        // Three events share day 1 and stack in one lane. C's offset plus 30 must stay below the
        // smallest offset in that stack.
        Assert.True(y["C"] + 30 < new[] { y["A1"], y["A2"], y["A3"] }.Min());
    }

    [Fact]
    public void Popover_names_each_person_once_and_shows_the_amount()
    {
        var ev = Ev("Оплата");
        // Actor and approver are the same name. Only the initiator line should appear, with no
        // performer or approver line, and the amount gets a rouble sign.
        ev[0].ActorName = ev[0].ApproverName = "Иван";
        ev[0].Amount = 15;
        var html = R.RenderContent(ev);

        Assert.Contains("Инициатор:</span><span>Иван</span>", html);
        Assert.DoesNotContain("Выполнил:", html);
        Assert.DoesNotContain("Подтвердил:", html);
        Assert.Contains("Сумма:</span><span>15 ₽</span>", html);
    }

    [Theory]
    [InlineData("estimate", true, "e", "app://estimate/{1}", "/estimates/{1}")]
    [InlineData("estimate", false, "e", null, null)]
    [InlineData("estimate", true, "fbco", null, null)]
    [InlineData("bill", true, "fb", "app://bill/{1}/{2}", null)]
    [InlineData("bill", true, "f", null, null)]
    [InlineData("client", true, "c", "app://client/{1}", null)]
    [InlineData("construction_object", true, "o", "app://construction-object/{1}", null)]
    [InlineData("payment", true, "efbco", null, null)]
    public void Presets_link_only_openable_targets_with_their_ids(string type, bool canOpen, string ids, string? maui, string? web)
    {
        // Each letter in ids sets one id: e the estimate, f the fund request, c the client and o
        // the construction object, all Id1. b sets the bill, Id2.
        Guid? Has(char c) => ids.Contains(c) ? Id1 : null;
        var ev = new ClientHistoryEvent
        {
            TargetType = type, CanOpen = canOpen, EstimateId = Has('e'), FundRequestId = Has('f'), ClientId = Has('c'),
            ConstructionObjectId = Has('o'), FundRequestBillId = ids.Contains('b') ? Id2 : null
        };
        string? Expand(string? s) => s?.Replace("{1}", $"{Id1}").Replace("{2}", $"{Id2}");

        // ForMaui links estimates, bills with both fund request and bill ids, clients and objects.
        // ForWeb links only estimates. An unopenable event, an estimate lacking its id, a bill
        // lacking its bill id and a payment get no link.
        Assert.Equal(Expand(maui), O.ForMaui().HrefBuilder(ev));
        Assert.Equal(Expand(web), O.ForWeb().HrefBuilder(ev));
    }
}
