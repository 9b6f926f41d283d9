/*
 * Holds settings for rendering a client history timeline, plus two presets: one for a full
 * document with a header and app-scheme links for several target kinds, and one for a fragment
 * that links only estimates to web paths. HrefBuilder maps each event to a link, or to null for no
 * link.
 */
using System;
using IxneNia.Models.History;

namespace IxneNia.Shared.History;

public sealed class ClientHistoryTimelineRenderOptions
{
    public bool FullDocument { get; init; }
    public bool IncludeHeader { get; init; }
    public string BackHref { get; init; } = "";
    public bool CompactDates { get; init; }
    /// <summary>
    /// By default every event gets null, so no event is linked.
    /// </summary>
    public Func<ClientHistoryEvent, string?> HrefBuilder { get; init; } = _ => null;

    /// <summary>
    /// An event is linked only when CanOpen is true and its TargetType's ids are present; a "bill"
    /// needs both FundRequestId and FundRequestBillId, and unknown types yield null.
    /// </summary>
    public static ClientHistoryTimelineRenderOptions ForMaui() => new()
    {
        FullDocument = true,
        IncludeHeader = true,
        BackHref = "app://client/",
        HrefBuilder = item => item.CanOpen
            ? item.TargetType switch
            {
                "estimate" when item.EstimateId.HasValue => $"app://estimate/{item.EstimateId}",
                "bill" when item.FundRequestId.HasValue && item.FundRequestBillId.HasValue => $"app://bill/{item.FundRequestId}/{item.FundRequestBillId}",
                "client" when item.ClientId.HasValue => $"app://client/{item.ClientId}",
                "construction_object" when item.ConstructionObjectId.HasValue => $"app://construction-object/{item.ConstructionObjectId}",
                _ => null
            }
            : null
    };

    /// <summary>
    /// BackHref stays empty and CompactDates false in this preset.
    /// </summary>
    public static ClientHistoryTimelineRenderOptions ForWeb() => new()
    {
        FullDocument = false,
        IncludeHeader = false,
        HrefBuilder = item => item.CanOpen && item.TargetType == "estimate" && item.EstimateId.HasValue
            ? $"/estimates/{item.EstimateId}"
            : null
    };
}
