/*
 * Enumerates three node kinds: client, object and estimate.
 */
namespace IxneNia.Models;

public enum COENodeType
{
    Client,
    Object,
    Estimate
}
