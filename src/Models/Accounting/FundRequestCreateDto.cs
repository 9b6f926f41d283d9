/*
 * Builds a new fund request with its bills and checks the bill rules locally. ValidateOrThrow
 * stops at the first bill that breaks a rule and throws ArgumentException.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Accounting
{
    public class FundRequestCreateDto
    {
        [JsonPropertyName("company")]
        public Guid CompanyId { get; set; }

        [JsonPropertyName("type")]
        public FundRequestType Type { get; set; }

        [JsonPropertyName("title")]
        public string? Title { get; set; }

        [JsonPropertyName("comment")]
        public string? Comment { get; set; }

        /// <summary>
        /// Defaults to Submitted when the caller sets no status.
        /// </summary>
        [JsonPropertyName("status")]
        public FundRequestStatus Status { get; set; } = FundRequestStatus.Submitted;

        [JsonPropertyName("bills")]
        public List<FundRequestBillCreateDto> Bills { get; set; } = new();

        /// <summary>
        /// Each bill is checked in turn. In an Operational request a bill may carry no client,
        /// object or estimate id; for any other type it needs all three. Example: a non-operational
        /// bill with only ClientId set fails the second check. RequiresInvoiceDocument defaults to
        /// true, so the non-cash check fails only when a caller has set it to false.
        /// </summary>
        public void ValidateOrThrow()
        {
            if (Bills == null || Bills.Count == 0)
                throw new ArgumentException("Нужно добавить минимум 1 счет.");

            foreach (var b in Bills)
            {
                if (Type == FundRequestType.Operational)
                {
                    if (b.ClientId.HasValue || b.ConstructionObjectId.HasValue || b.EstimateId.HasValue)
                        throw new ArgumentException("В операционном запросе нельзя указывать клиента/объект/смету/позиции.");
                }
                else
                {
                    if (!b.ClientId.HasValue || !b.ConstructionObjectId.HasValue || !b.EstimateId.HasValue)
                        throw new ArgumentException("В проектном счете обязательны client_id, construction_object_id, estimate_id.");
                }

                // для безнала обязателен документ счета (invoice)
                if (b.PaymentMethod == PaymentMethod.NonCash && !b.RequiresInvoiceDocument)
                    throw new ArgumentException("Для безнала обязательно приложить документ счета (invoice).");
            }
        }
    }
}
