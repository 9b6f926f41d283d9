/*
 * Turns a list of client history events into an HTML timeline, either as a complete page or as a
 * fragment that starts with its own stylesheet. The public entry points copy the caller's options
 * with FullDocument fixed and hand them to Render. Render sorts the events by time and, when there
 * are any, has BuildLayout compute positions before RenderTimeline writes the markup. BuildLayout
 * groups events into day columns and places each day along a horizontal axis as a percentage of
 * the area width. It alternates days above and below the axis and moves colliding columns into
 * farther lanes. Popovers and aria labels are built from the same rows, and each event-supplied
 * string passes through Html before output.
 */
using System.Globalization;
using System.Net;
using System.Text;
using IxneNia.Models.History;

namespace IxneNia.Shared.History;

public static class ClientHistoryTimelineRenderer
{
    /// <summary>
    /// Width used only as the DefaultIfEmpty fallback when a day column's width is estimated.
    /// </summary>
    private const int StripWidthPx = 318;
    /// <summary>
    /// Height of one event strip in pixels; it must match the height:30px of .cht-event in
    /// CssBlock, or connectors and stacked strips will misalign.
    /// </summary>
    private const int StripHeightPx = 30;
    /// <summary>
    /// Vertical pixels between strips stacked in the same day, so strip i of a day starts at
    /// StackTop + i * 40.
    /// </summary>
    private const int StackGapPx = 10;
    /// <summary>
    /// Pixels between the axis line and the nearest edge of a stack, on both the top and the bottom
    /// side.
    /// </summary>
    private const int AxisGapPx = 46;
    private const int LaneGapPx = 34;
    /// <summary>
    /// Used twice: as the pixel gap between adjacent columns in compact mode, and, converted to a
    /// percentage, as padding on both sides of a column when lanes check for collisions.
    /// </summary>
    private const int HorizontalGapPx = 62;

    /// <summary>
    /// Shared stylesheet that positions elements through custom properties (--x, --y, --w,
    /// --line-y, --color, --cx) set inline by RenderTimeline. translateX(-50%) centres day markers,
    /// connectors and strips on their X percentage. Connectors sit at z-index 4 beneath strips at
    /// 20, and a hovered strip rises to 10000 so its popover covers its neighbours.
    /// </summary>
    private const string CssBlock = """
<style>
*{box-sizing:border-box}
body{margin:0;font-family:Inter,-apple-system,BlinkMacSystemFont,"Segoe UI",sans-serif;background:#f6f8fb;color:#101828}
.cht-shell{padding:18px 28px 32px}
.cht-head{display:flex;align-items:flex-start;margin-bottom:20px;gap:24px}
.cht-title-wrap{display:flex;align-items:flex-start;gap:16px}
.cht-back{width:48px;height:48px;border-radius:14px;border:1px solid #d9e2ef;background:#fff;color:#344054;font-size:26px;text-decoration:none;display:grid;place-items:center;line-height:1}
.cht-head h1{margin:0;font-size:30px;line-height:1.15;font-weight:800;letter-spacing:0}
.cht-subtitle{margin-top:7px;color:#667085;font-size:15px}
.cht-card{background:#fff;border:1px solid #e1e8f0;border-radius:18px;box-shadow:0 14px 34px rgba(16,24,40,.07);padding:26px 24px 16px;overflow-x:auto}
.cht-area{position:relative;padding:0 48px}
.cht-line{position:absolute;left:48px;right:48px;top:var(--line-y);height:2px;background:#8aa2c0;z-index:1}
.cht-line:after{content:"";position:absolute;right:-2px;top:-5px;width:10px;height:10px;border-top:2px solid #637b99;border-right:2px solid #637b99;transform:rotate(45deg)}
.cht-day{position:absolute;left:var(--x);top:var(--line-y);transform:translateX(-50%);z-index:5}
.cht-day-dot{width:13px;height:13px;border-radius:50%;background:#fff;border:2px solid var(--color);transform:translateY(-6px)}
.cht-day-label{position:absolute;top:24px;left:50%;transform:translateX(-50%);white-space:nowrap;font-size:11px;color:#667085}
.cht-connector{position:absolute;left:calc(var(--x) + var(--cx));top:var(--y1);height:calc(var(--y2) - var(--y1));width:1px;border-left:2px dotted var(--color);transform:translateX(-50%);opacity:.5;z-index:4;pointer-events:none}
.cht-connector:after{content:"";position:absolute;left:-4px;width:7px;height:7px;border-radius:50%;background:var(--color)}
.cht-connector.cht-top:after{bottom:-4px}.cht-connector.cht-bottom:after{top:-4px}
.cht-event{position:absolute;left:var(--x);top:var(--y);width:var(--w);height:30px;padding:4px 8px;border:1px solid color-mix(in srgb,var(--color) 62%,#c6d2e1);border-left:4px solid var(--color);border-radius:8px;background:#fff;box-shadow:0 4px 9px rgba(16,24,40,.035);transform:translateX(-50%);transition:.14s ease;z-index:20;text-decoration:none;color:inherit;display:grid;grid-template-columns:21px max-content max-content 18px;align-items:center;gap:7px;overflow:visible}
.cht-event:hover,.cht-event:focus-within{border-color:var(--color);box-shadow:0 8px 18px rgba(16,24,40,.08);transform:translateX(-50%) translateY(-1px);z-index:10000}
.cht-clickable{cursor:pointer}.cht-locked{opacity:.88;cursor:default}
.cht-event-icon{width:19px;height:19px;border-radius:6px;background:color-mix(in srgb,var(--color) 12%,#fff);color:var(--color);display:grid;place-items:center;font-size:12px;font-weight:800;line-height:1}
.cht-event-title{font-size:12px;line-height:1;font-weight:800;color:#101828;white-space:nowrap;overflow:visible;text-overflow:clip}
.cht-event-info{position:relative;width:16px;height:16px;border-radius:50%;background:#eef4ff;color:#2f80ed;display:grid;place-items:center;font-size:10px;font-weight:800;cursor:help}
.cht-popover{display:none;position:absolute;left:22px;top:-12px;width:320px;max-width:320px;padding:11px 13px;border:1px solid #d9e2ef;border-radius:10px;background:#fff;box-shadow:0 14px 32px rgba(16,24,40,.16);color:#344054;font-size:12px;font-weight:600;line-height:1.45;white-space:normal;z-index:10001;pointer-events:auto}
.cht-popover-row{display:grid;grid-template-columns:94px minmax(0,1fr);gap:8px;margin:0 0 5px}
.cht-popover-row:last-child{margin-bottom:0}
.cht-popover-label{color:#667085;font-weight:800}
.cht-event-info:hover .cht-popover,.cht-event-info:focus .cht-popover{display:block}
.cht-event-time{color:#667085;font-size:10px;font-weight:800;line-height:1;text-align:right;white-space:nowrap}
.cht-legend{min-width:1260px;margin-top:20px;border:1px solid #e1e8f0;border-radius:14px;background:#fff;padding:14px 18px;display:flex;align-items:center;gap:22px;color:#52627a;font-size:13px;flex-wrap:wrap}
.cht-legend-title{font-weight:700;color:#667085;margin-right:8px}.cht-legend-item{display:inline-flex;align-items:center;gap:8px;white-space:nowrap}.cht-legend-item i{width:8px;height:8px;border-radius:50%;background:var(--c)}
.cht-note{margin-top:18px;display:flex;align-items:center;gap:10px;color:#667085;font-size:13px}.cht-note-info{width:18px;height:18px;border-radius:50%;background:#98a2b3;color:#fff;display:grid;place-items:center;font-size:12px;font-weight:800}
.cht-empty{min-height:360px;display:grid;place-items:center;color:#667085;font-size:15px}
@media(max-width:900px){.cht-shell{padding:16px}.cht-card{padding:18px 14px 14px}.cht-head h1{font-size:26px}}
</style>
""";

    /// <summary>
    /// Builds a standalone HTML page, falling back to the ForMaui defaults when no options are
    /// given.
    /// </summary>
    public static string RenderDocument(
        IReadOnlyList<ClientHistoryEvent> events,
        ClientHistoryTimelineRenderOptions? options = null)
    {
        options ??= ClientHistoryTimelineRenderOptions.ForMaui();
        // A new options object is built so the caller's instance is not modified; only the five
        // properties listed here are carried over.
        options = new ClientHistoryTimelineRenderOptions
        {
            FullDocument = true,
            IncludeHeader = options.IncludeHeader,
            CompactDates = options.CompactDates,
            BackHref = options.BackHref,
            HrefBuilder = options.HrefBuilder
        };

        return Render(events, options);
    }

    /// <summary>
    /// Builds a fragment for embedding, falling back to the ForWeb defaults; the CssBlock is
    /// prepended so the fragment carries its own styles.
    /// </summary>
    public static string RenderContent(
        IReadOnlyList<ClientHistoryEvent> events,
        ClientHistoryTimelineRenderOptions? options = null)
    {
        options ??= ClientHistoryTimelineRenderOptions.ForWeb();
        options = new ClientHistoryTimelineRenderOptions
        {
            FullDocument = false,
            IncludeHeader = options.IncludeHeader,
            CompactDates = options.CompactDates,
            BackHref = options.BackHref,
            HrefBuilder = options.HrefBuilder
        };

        return Render(events, options);
    }

    /// <summary>
    /// Always produces a full page; the message is HTML-encoded before it is placed in the
    /// empty-state block.
    /// </summary>
    public static string RenderErrorDocument(string message)
    {
        return WrapDocument($"<div class=\"cht-empty\">Не удалось загрузить историю: {Html(message)}</div>");
    }

    private static string Render(
        IReadOnlyList<ClientHistoryEvent> sourceEvents,
        ClientHistoryTimelineRenderOptions options)
    {
        // OrderBy is stable, so events with equal timestamps keep their input order, which the day
        // grouping and its colour choice then inherit.
        var orderedEvents = sourceEvents
            .OrderBy(x => x.OccurredAt)
            .ToList();

        // An empty list gets a fixed empty-state message instead of a layout; BuildLayout needs at
        // least one event because it calls First and Max on the day list.
        var timelineHtml = orderedEvents.Count == 0
            ? "<div class=\"cht-empty\">История по выбранным фильтрам пока пустая</div>"
            : RenderTimeline(orderedEvents, options);

        if (options.IncludeHeader)
        {
            // The header and note wrap the empty-state message as well as a populated timeline.
            timelineHtml = RenderHeader(options.BackHref) + timelineHtml + RenderNote();
        }

        return options.FullDocument
            ? WrapDocument(timelineHtml)
            : CssBlock + timelineHtml;
    }

    private static string RenderTimeline(
        List<ClientHistoryEvent> events,
        ClientHistoryTimelineRenderOptions options)
    {
        var layout = BuildLayout(events, options.CompactDates);
        var sb = new StringBuilder();

        // The area's min-width and height are pixel values from the layout, while children are
        // placed by percentage X and pixel Y within it. --line-y is shared by the axis, the day
        // markers and the connector arithmetic below.
        sb.Append($"""
<section class="cht-card">
  <div class="cht-area" style="min-width:{layout.Width}px;height:{layout.AreaHeight}px;--line-y:{layout.LineY}px;">
    <div class="cht-line"></div>
""");

        foreach (var day in layout.Days)
        {
            sb.Append($"""
    <div class="cht-day" style="--x:{CssNumber(day.X)}%;--color:{Html(day.Color)};">
      <div class="cht-day-dot"></div>
      <div class="cht-day-label">{Html(day.Label)}</div>
    </div>
""");
        }

        // Connectors link each strip to the axis. A top strip's line runs from its bottom edge
        // down to the axis, and a bottom strip's line runs from the axis down to its top edge, so
        // both produce a positive --y2 minus --y1 height.
        foreach (var item in layout.Items)
        {
            var stripBottom = item.Y + StripHeightPx;
            var lineStart = item.Side == "top" ? stripBottom : layout.LineY;
            var lineEnd = item.Side == "top" ? layout.LineY : item.Y;
            sb.Append($"""
    <div class="cht-connector cht-{item.Side}"
       style="--x:{CssNumber(item.X)}%;--cx:{item.ConnectorOffset}px;--y1:{lineStart}px;--y2:{lineEnd}px;--color:{Html(item.Event.Color)};"></div>
""");
        }

        // A blank or whitespace href from HrefBuilder yields a non-interactive div marked
        // cht-locked; otherwise the strip becomes a link marked cht-clickable.
        foreach (var item in layout.Items)
        {
            var href = options.HrefBuilder(item.Event);
            var tag = string.IsNullOrWhiteSpace(href) ? "div" : "a";
            var hrefAttr = string.IsNullOrWhiteSpace(href) ? "" : $"href=\"{Html(href)}\" ";
            // The aria-label gets a single-line text joined with " · ", while the popover gets the
            // same rows as labelled HTML spans.
            var detailsText = BuildDetailsText(item.Event);
            var detailsHtml = BuildDetailsHtml(item.Event);
            sb.Append($"""
    <{tag} {hrefAttr}class="cht-event cht-{item.Side} {(string.IsNullOrWhiteSpace(href) ? "cht-locked" : "cht-clickable")}"
       style="--x:{CssNumber(item.X)}%;--y:{item.Y}px;--w:{item.Width}px;--color:{Html(item.Event.Color)};"
       aria-label="{Html(detailsText)}">
      <span class="cht-event-icon">{Html(item.Event.Icon)}</span>
      <span class="cht-event-title">{Html(item.Event.Title)}</span>
      <span class="cht-event-time">{Html(item.Event.TimeLabel)}</span>
      <span class="cht-event-info" tabindex="0">i<span class="cht-popover">{detailsHtml}</span></span>
    </{tag}>
""");
        }

        // The legend is static: its six colours are written regardless of which event types are
        // present.
        sb.Append("""
  </div>
  <div class="cht-legend">
    <span class="cht-legend-title">Типы событий</span>
    <span class="cht-legend-item"><i style="--c:#2f80ed"></i>Клиенты</span>
    <span class="cht-legend-item"><i style="--c:#119da4"></i>Объекты</span>
    <span class="cht-legend-item"><i style="--c:#7c3aed"></i>Сметы</span>
    <span class="cht-legend-item"><i style="--c:#16a34a"></i>Статусы</span>
    <span class="cht-legend-item"><i style="--c:#f97316"></i>Счета</span>
    <span class="cht-legend-item"><i style="--c:#27ae60"></i>Оплаты</span>
  </div>
</section>
""");

        return sb.ToString();
    }

    /// <summary>
    /// Returns strips with final coordinates, date labels with their X percentages, and the area's
    /// pixel width, height and axis Y. Dates are grouped by the local calendar day, and within a
    /// day events stay ordered by time.
    /// </summary>
    private static (List<LayoutItem> Items, List<(string Label, double X, string Color)> Days, int Width, int AreaHeight, int LineY) BuildLayout(
        List<ClientHistoryEvent> events,
        bool compactDates)
    {
        var days = events
            .GroupBy(x => x.OccurredAt.ToLocalTime().Date)
            .OrderBy(x => x.Key)
            .Select(x => new DayColumn
            {
                Date = x.Key,
                Events = x.OrderBy(e => e.OccurredAt).ToList(),
                Color = x.FirstOrDefault()?.Color ?? "#2f80ed"
            })
            .ToList();

        foreach (var day in days)
        {
            // A column is as wide as its widest estimated strip, with at least 170px.
            day.Width = Math.Max(170, day.Events.Select(EstimateWidth).DefaultIfEmpty(StripWidthPx).Max());
        }

        // Group key is the calendar day in the local time zone of the machine running this code, so
        // events near midnight UTC can land on different days depending on where this runs.
        var contentWidth = days.Sum(day => day.Width) + Math.Max(0, days.Count - 1) * HorizontalGapPx;
        // The area gets 220px beyond the content and a floor of 1260px compact or 1500px spread.
        // For example, three 200px days give 600 + 2*62 = 724, plus 220 is 944, so the floor of
        // 1260 wins in compact mode.
        var width = Math.Max(compactDates ? 1260 : 1500, contentWidth + 220);
        var maxWidth = days.Max(day => day.Width);
        var maxColumnWidthPercent = maxWidth / (double)width * 100;
        var gapPercent = HorizontalGapPx / (double)width * 100;
        // The inset from each edge is half the widest column plus 2.5%; with a 200px widest column
        // in 1500px that is 6.67 + 2.5 = 9.17%.
        var leftPoint = maxColumnWidthPercent / 2 + 2.5;
        var startDate = days.First().Date;
        var lastDate = days.Last().Date;
        // Floored at 1 so a single distinct date does not divide by zero.
        var totalDays = Math.Max(1, (lastDate - startDate).TotalDays);

        if (compactDates)
        {
            // Compact mode centres the columns as a packed row. Continuing the 724px example in
            // 1260px, the offset starts at 268, the first centre is (268 + 100) / 1260 = 29.2%,
            // and the next offset is 268 + 262 = 530.
            var leftOffset = (width - contentWidth) / 2.0;
            foreach (var day in days)
            {
                day.X = (leftOffset + day.Width / 2.0) / width * 100;
                day.StackHeight = day.Events.Count * StripHeightPx + Math.Max(0, day.Events.Count - 1) * StackGapPx;
                leftOffset += day.Width + HorizontalGapPx;
            }
        }
        else
        {
            foreach (var day in days)
            {
                // Spread mode places days proportionally to their date across the inset range.
                // With a 9.17% inset, a day 5 of 10 days in lands at 9.17 + 0.5 * 81.67 = 50%; a
                // single day is centred.
                day.X = days.Count == 1
                    ? 50
                    : leftPoint + ((day.Date - startDate).TotalDays / totalDays) * (100 - leftPoint * 2);
                // Keeps each centre inside the inset so even the widest column stays within the
                // area.
                day.X = Math.Clamp(day.X, leftPoint, 100 - leftPoint);
                day.StackHeight = day.Events.Count * StripHeightPx + Math.Max(0, day.Events.Count - 1) * StackGapPx;
            }
        }

        var tops = new List<List<(double Left, double Right)>>();
        var bottoms = new List<List<(double Left, double Right)>>();
        for (var i = 0; i < days.Count; i++)
        {
            // Days alternate top, bottom, top, and so on by their index in date order, not by date
            // parity, and each side keeps its own lane list.
            var side = i % 2 == 0 ? "top" : "bottom";
            var lanes = side == "top" ? tops : bottoms;
            var columnWidthPercent = days[i].Width / (double)width * 100;
            days[i].Side = side;
            days[i].Lane = PlaceColumnOnSide(lanes, days[i].X, columnWidthPercent, gapPercent);
        }

        // A farther lane clears the tallest stack of each nearer lane on its side, plus the lane
        // gap, so single-strip stacks move 64px (strip 30 + lane gap 34) per lane.
        int LaneShift(DayColumn day) => Enumerable.Range(0, day.Lane)
            .Sum(nearer => days.Where(x => x.Side == day.Side && x.Lane == nearer).Max(x => x.StackHeight) + LaneGapPx);

        // The height needed on each side is the largest stack plus its lane shift, taken over that
        // side's days; a side with no days contributes 0.
        var topHeight = Math.Max(
            days.Where(day => day.Side == "top").Select(day => day.StackHeight + LaneShift(day)).DefaultIfEmpty(0).Max(),
            0);
        var bottomHeight = Math.Max(
            days.Where(day => day.Side == "bottom").Select(day => day.StackHeight + LaneShift(day)).DefaultIfEmpty(0).Max(),
            0);
        // The axis sits at least 118px from the area top. One top day of three strips (3*30 + 2*10
        // = 110) gives 110 + 46 + 28 = 184.
        var lineY = Math.Max(118, topHeight + AxisGapPx + 28);
        // Continuing that example, one bottom strip of 30px gives an area height of 184 + 46 + 30
        // + 92 = 352.
        var areaHeight = lineY + AxisGapPx + bottomHeight + 92;

        var items = new List<LayoutItem>();
        foreach (var day in days)
        {
            var laneShift = LaneShift(day);
            if (day.Side == "top")
            {
                // Top stacks grow upward from the axis; a higher lane number moves the whole stack
                // farther up, past the stacks of the nearer lanes.
                day.StackTop = lineY - AxisGapPx - day.StackHeight - laneShift;
            }
            else
            {
                // Bottom stacks start below the axis and move farther down with each lane; in the
                // example above the first bottom stack starts at 184 + 46 = 230.
                day.StackTop = lineY + AxisGapPx + laneShift;
            }

            day.StackBottom = day.StackTop + day.StackHeight;
            for (var i = 0; i < day.Events.Count; i++)
            {
                items.Add(new LayoutItem
                {
                    Event = day.Events[i],
                    Side = day.Side,
                    X = day.X,
                    Width = EstimateWidth(day.Events[i]),
                    ConnectorOffset = GetConnectorOffset(i, day.Events.Count),
                    Y = day.StackTop + i * (StripHeightPx + StackGapPx)
                });
            }
        }

        // Labels use a fixed day.month.year pattern, and the colour is the day's own colour, not a
        // legend colour.
        var finalDays = days.Select(x => (x.Date.ToString("dd.MM.yyyy"), x.X, x.Color)).ToList();
        return (items, finalDays, width, areaHeight, lineY);
    }

    /// <summary>
    /// Widens the column by the gap on both sides, so two columns in one lane end up at least two
    /// gaps apart. If no existing lane fits, a new farther lane is opened.
    /// </summary>
    private static int PlaceColumnOnSide(List<List<(double Left, double Right)>> lanes, double x, double widthPercent, double gapPercent)
    {
        var left = x - widthPercent / 2 - gapPercent;
        var right = x + widthPercent / 2 + gapPercent;
        var found = TryPlace(lanes, left, right);
        if (found >= 0)
        {
            return found;
        }

        lanes.Add(new List<(double Left, double Right)> { (left, right) });
        return lanes.Count - 1;
    }

    /// <summary>
    /// Takes the first lane where the interval overlaps no stored interval; touching edges count as
    /// free. For example, 200px columns at 30% and 50% in 1500px give [19.2, 40.8] and [39.2,
    /// 60.8], which overlap, so the second goes to lane 1.
    /// </summary>
    private static int TryPlace(List<List<(double Left, double Right)>> lanes, double left, double right)
    {
        for (var i = 0; i < lanes.Count; i++)
        {
            var lane = lanes[i];
            if (!lane.All(x => right <= x.Left || left >= x.Right))
            {
                continue;
            }

            // The interval is recorded only on success, so later columns see it.
            lane.Add((left, right));
            return i;
        }

        return -1;
    }

    private static int GetConnectorOffset(int index, int total)
    {
        // A lone strip's connector sits exactly on the day centre.
        if (total <= 1)
        {
            return 0;
        }

        var center = (total - 1) / 2.0;
        // Connectors of one day fan out 6px apart around the day centre; 3 strips give -6, 0, +6.
        // They are held within ±18px, so from 9 strips on the outer ones share a position.
        return Math.Clamp((int)Math.Round((index - center) * 6), -18, 18);
    }

    /// <summary>
    /// Estimates a strip's pixel width from character counts: 7.4px per character above code 127
    /// and 6.5 otherwise, a time label of at least 32px, the 21px and 18px icon and info grid
    /// columns from CSS, plus 48. A 10-character ASCII title with "14:30" gives 21 + 65 + 32 + 18 +
    /// 48 = 184, and the result is held within 170..460.
    /// </summary>
    private static int EstimateWidth(ClientHistoryEvent item)
    {
        var title = item.Title ?? "";
        var time = item.TimeLabel ?? "";
        var titleWidth = title.Sum(ch => ch > 127 ? 7.4 : 6.5);
        var timeWidth = Math.Max(32, time.Length * 6.2);
        var width = 21 + titleWidth + timeWidth + 18 + 48;
        return Math.Clamp((int)Math.Ceiling(width), 170, 460);
    }

    private static List<(string Label, string Value)> BuildDetailsRows(ClientHistoryEvent item)
    {
        // The date is converted to local time with a fixed invariant pattern; the title row is
        // always added here but is dropped by the final filter if it is blank.
        var rows = new List<(string Label, string Value)>
        {
            ("Дата", item.OccurredAt.ToLocalTime().ToString("dd.MM.yyyy HH:mm", CultureInfo.InvariantCulture)),
            ("Действие", item.Title)
        };

        if (!string.IsNullOrWhiteSpace(item.Description))
        {
            rows.Add(("Описание", item.Description!));
        }

        // ActorName fills in for a missing initiator or performer. When both fall back to it, the
        // names are equal, so only the initiator row appears.
        var initiatorName = FirstNonEmpty(item.InitiatorName, item.ActorName);
        var performerName = FirstNonEmpty(item.PerformerName, item.ActorName);
        if (!string.IsNullOrWhiteSpace(initiatorName))
        {
            rows.Add(("Инициатор", initiatorName));
        }

        if (!string.IsNullOrWhiteSpace(performerName) &&
            !string.Equals(performerName, initiatorName, StringComparison.Ordinal))
        {
            rows.Add(("Выполнил", performerName));
        }

        // The approver row is shown only when the name differs, by exact ordinal comparison, from
        // both the initiator and the performer already listed.
        if (!string.IsNullOrWhiteSpace(item.ApproverName) &&
            !string.Equals(item.ApproverName, initiatorName, StringComparison.Ordinal) &&
            !string.Equals(item.ApproverName, performerName, StringComparison.Ordinal))
        {
            rows.Add(("Подтвердил", item.ApproverName!));
        }

        if (!string.IsNullOrWhiteSpace(item.EstimateTitle))
        {
            rows.Add(("Смета", item.EstimateTitle!));
        }

        if (!string.IsNullOrWhiteSpace(item.ConstructionObjectName))
        {
            rows.Add(("Объект", item.ConstructionObjectName!));
        }

        if (item.Amount.HasValue)
        {
            // The N0 format follows the current culture's group separator, with no decimals.
            rows.Add(("Сумма", $"{item.Amount.Value:N0} ₽"));
        }

        // Removes any row whose value ended up blank, such as an empty title.
        return rows
            .Where(x => !string.IsNullOrWhiteSpace(x.Value))
            .ToList();
    }

    private static string FirstNonEmpty(params string?[] values)
    {
        // Returns the first value that is not null or whitespace, or an empty string when none is.
        return values.FirstOrDefault(x => !string.IsNullOrWhiteSpace(x)) ?? string.Empty;
    }

    private static string BuildDetailsText(ClientHistoryEvent item)
    {
        return string.Join(" · ", BuildDetailsRows(item).Select(x => $"{x.Label}: {x.Value}"));
    }

    private static string BuildDetailsHtml(ClientHistoryEvent item)
    {
        var rows = BuildDetailsRows(item);
        var sb = new StringBuilder();
        foreach (var row in rows)
        {
            sb.Append($"<span class=\"cht-popover-row\"><span class=\"cht-popover-label\">{Html(row.Label)}:</span><span>{Html(row.Value)}</span></span>");
        }

        return sb.ToString();
    }

    private static string RenderHeader(string? backHref)
    {
        // Without a back address the control is a plain button with no action in this markup;
        // otherwise it is a link to the encoded address.
        var back = string.IsNullOrWhiteSpace(backHref)
            ? "<button class=\"cht-back\" type=\"button\">‹</button>"
            : $"<a class=\"cht-back\" href=\"{Html(backHref)}\">‹</a>";

        return $"""
<section class="cht-head">
  <div class="cht-title-wrap">
    {back}
    <div>
      <h1>История клиента</h1>
      <div class="cht-subtitle">Все действия по клиенту и объекту по датам</div>
    </div>
  </div>
</section>
""";
    }

    private static string RenderNote()
    {
        return "<div class=\"cht-note\"><span class=\"cht-note-info\">i</span><span>Отображаются события в выбранном периоде. Часовой пояс: Москва (UTC+3)</span></div>";
    }

    /// <summary>
    /// Places CssBlock in the head and wraps the body in the cht-shell main element.
    /// </summary>
    private static string WrapDocument(string body)
    {
        return $"""
<!DOCTYPE html>
<html lang="ru">
<head>
  <meta charset="UTF-8" />
  <meta name="viewport" content="width=device-width, initial-scale=1.0" />
  {CssBlock}
</head>
<body>
  <main class="cht-shell">
    {body}
  </main>
</body>
</html>
""";
    }

    private static string Html(string? value)
    {
        // Null becomes an empty string. The encoding is used both for text content and inside
        // double-quoted attributes.
        return WebUtility.HtmlEncode(value ?? "");
    }

    private static string CssNumber(double value)
    {
        // Uses the invariant culture so CSS always gets a point as the decimal separator, with up
        // to three decimals; for example, 9.1666 becomes "9.167".
        return value.ToString("0.###", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// One positioned strip: X is the day's centre as a percentage of the area width, and Y is the
    /// strip's top edge in pixels from the area top.
    /// </summary>
    private sealed class LayoutItem
    {
        public ClientHistoryEvent Event { get; init; } = new();

        public string Side { get; init; } = "bottom";

        public double X { get; init; }

        public int Y { get; set; }

        public int Width { get; init; }

        /// <summary>
        /// Horizontal pixel shift of this strip's connector from the day centre, from
        /// GetConnectorOffset.
        /// </summary>
        public int ConnectorOffset { get; init; }
    }

    /// <summary>
    /// Working state for one calendar day, filled in across BuildLayout's passes: width first, then
    /// X and stack height, then side and lane, then vertical placement.
    /// </summary>
    private sealed class DayColumn
    {
        public DateTime Date { get; init; }

        public List<ClientHistoryEvent> Events { get; init; } = new();

        public string Side { get; set; } = "bottom";

        public double X { get; set; }

        /// <summary>
        /// Index into its side's lane list, where 0 is nearest the axis; LaneShift converts it into
        /// pixels.
        /// </summary>
        public int Lane { get; set; }

        public int StackHeight { get; set; }

        public int StackTop { get; set; }

        public int StackBottom { get; set; }

        public int Width { get; set; }

        public string Color { get; set; } = "#2f80ed";
    }
}
