using System;
using System.Text.Json.Serialization;

namespace IxneNia.Models.Admin
{
    /// <summary>
    /// Точка графика сводки: дата и значение
    /// </summary>
    public class ChartPointDto
    {
        [JsonPropertyName("date")]
        public DateTime Date { get; set; }

        [JsonPropertyName("value")]
        public decimal Value { get; set; }
    }
}
