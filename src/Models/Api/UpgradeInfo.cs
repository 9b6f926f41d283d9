/*
 * Empty obsolete alias of UpgradeDto that keeps old references compiling, with a warning.
 */
using System;
using System.Text.Json.Serialization;

namespace IxneNia.Models.Api
{
    [Obsolete("Используйте UpgradeDto")]
    public class UpgradeInfo : UpgradeDto
    {
    }
}
