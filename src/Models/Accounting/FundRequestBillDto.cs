/*
 * Declares fund-request type and payment method enums, both serialised as member names.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Accounting;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum FundRequestType
{
    Operational,
    Project
}

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum PaymentMethod
{
    Cash,
    NonCash
}
