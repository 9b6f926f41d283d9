/*
 * Parameters of a calculator-built estimate, sent as JSON. Every field except ConstructionObjectId
 * has a default, so a fresh instance is already a complete request: a one-floor 10 × 8 building
 * with a mansard, heated area 120, four wet points, 20 piles and both engineering blocks included.
 */
using System.Text.Json.Serialization;

namespace IxneNia.Models.Estimates
{
    public class EstimateCalculationRequest
    {
        [JsonPropertyName("construction_object")]
        public Guid ConstructionObjectId { get; set; }

        [JsonPropertyName("title")]
        public string Title { get; set; } = "Смета из калькулятора";

        [JsonPropertyName("city")]
        public string City { get; set; } = "Москва";

        [JsonPropertyName("heated_area")]
        public decimal HeatedArea { get; set; } = 120;

        [JsonPropertyName("floors_count")]
        public int FloorsCount { get; set; } = 1;

        [JsonPropertyName("has_mansard")]
        public bool HasMansard { get; set; } = true;

        [JsonPropertyName("building_length")]
        public decimal BuildingLength { get; set; } = 10;

        [JsonPropertyName("building_width")]
        public decimal BuildingWidth { get; set; } = 8;

        [JsonPropertyName("wet_points_count")]
        public int WetPointsCount { get; set; } = 4;

        [JsonPropertyName("include_external_engineering")]
        public bool IncludeExternalEngineering { get; set; } = true;

        [JsonPropertyName("include_internal_engineering")]
        public bool IncludeInternalEngineering { get; set; } = true;

        [JsonPropertyName("piles_count")]
        public int PilesCount { get; set; } = 20;

        /// <summary>
        /// Defaults are independent of one another: changing BuildingLength or BuildingWidth does
        /// not alter GrillageLength or HeatedArea.
        /// </summary>
        [JsonPropertyName("grillage_length")]
        public decimal GrillageLength { get; set; } = 36;

        /// <summary>
        /// A percentage, so the default 2 means two percent.
        /// </summary>
        [JsonPropertyName("unforeseen_percent")]
        public decimal UnforeseenPercent { get; set; } = 2;
    }
}
