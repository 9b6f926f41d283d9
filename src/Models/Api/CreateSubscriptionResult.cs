/*
 * Shapes the reply to creating a subscription: a success flag and message, with the new
 * subscription and its payment wrapped in a data object. Only PaymentId has an explicit JSON name;
 * the other properties bind by name under whatever serializer options the caller uses.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Api
{
    public class PaymentData
    {
        [JsonPropertyName("payment_id")]
        public string PaymentId { get; set; }
        
        public string? PublicId { get; set; }
        
        public decimal? Amount { get; set; }
        
        public string? Currency { get; set; }
        
        /// <summary>
        /// Typed as object, so any payment payload shape is accepted, and callers must inspect it
        /// themselves.
        /// </summary>
        public object? Data { get; set; }
    }

    public class CreateSubscriptionResult
    {
        public bool Success { get; set; }
        public CreateSubscriptionResultData Data { get; set; }
        public string? Message { get; set; }
    }

    public class CreateSubscriptionResultData
    {
        public SubscriptionDetailsDto Subscription { get; set; }
        public PaymentData Payment { get; set; }
        public string? Message { get; set; }
    }
}
