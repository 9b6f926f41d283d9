/*
 * Estimate model exchanged as JSON, with change notification for bindings. Its totals come from
 * two sources. When Items holds entries, TotalCost, BaseCost, CostWithoutEstimateMarkup and
 * TotalMarkupAmount are recomputed from the items on every read; otherwise TotalCost falls back to
 * the stored TotalCostValue. FinalTotalCost then adds the unforeseen-expenses amount and subtracts
 * the discount amount. Setters with backing fields raise PropertyChanged only when the value
 * really changes, and the cost-related setters also raise it for the totals that depend on them.
 */
using IxneNia.Converters;
using IxneNia.Models.Objects;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Runtime.CompilerServices;
using System.Text.Json.Serialization;

namespace IxneNia.Models.Estimates
{
    public class Estimate : INotifyPropertyChanged
    {
        /// <summary>
        /// Each new instance gets a fresh Guid; deserialization replaces it when the JSON carries
        /// "id".
        /// </summary>
        [JsonPropertyName("id")]
        public Guid Id { get; set; } = Guid.NewGuid();

        [JsonPropertyName("company")]
        public Guid CompanyId { get; set; }

        [JsonPropertyName("title")]
        public string Title
        {
            get => _title;
            set
            {
                // The assignment and the event happen only on a real change, so setting the same
                // title again raises nothing.
                if (_title != value)
                {
                    _title = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        private string _title = "";

        [JsonPropertyName("construction_object")]
        public Guid ConstructionObjectId { get; set; }

        /// <summary>
        /// Not serialized; the object's name and address travel in the separate string properties
        /// below.
        /// </summary>
        [JsonIgnore]
        public ConstructionObject? ConstructionObject { get; set; }

        [JsonPropertyName("construction_object_name")]
        public string? ConstructionObjectName { get; set; }

        [JsonPropertyName("construction_object_address")]
        public string? ConstructionObjectAddress { get; set; }

        [JsonPropertyName("client_name")]
        public string? ClientName { get; set; }

        [JsonPropertyName("client_phone")]
        public string? ClientPhone { get; set; }

        [JsonPropertyName("client_email")]
        public string? ClientEmail { get; set; }

        [JsonPropertyName("estimate_markup_percent")]
        public decimal EstimateMarkupPercent { get; set; }

        [JsonPropertyName("estimate_markup_multiplier")]
        public decimal EstimateMarkupMultiplier { get; set; }

        /// <summary>
        /// Stored figure from the JSON; BaseCost below is computed from Items and does not read
        /// this value.
        /// </summary>
        [JsonPropertyName("base_cost")]
        public decimal BaseCostValue { get; set; }

        /// <summary>
        /// Sum of Cost over all items; 0 for an empty list. Not serialized.
        /// </summary>
        [JsonIgnore]
        public decimal BaseCost =>
            Items.Sum(x => x.Cost);

        [JsonPropertyName("cost_without_estimate_markup")]
        public decimal CostWithoutEstimateMarkupValue { get; set; }

        /// <summary>
        /// Sum of TotalCost over all items, taken before the estimate-level markup is applied.
        /// </summary>
        [JsonIgnore]
        public decimal CostWithoutEstimateMarkup =>
            Items.Sum(x => x.TotalCost);

        [JsonPropertyName("total_cost")]
        public decimal TotalCostValue
        {
            get => _totalCostValue;
            set
            {
                if (_totalCostValue != value)
                {
                    _totalCostValue = value;
                    OnPropertyChanged(nameof(TotalCostValue));
                    // TotalCost and FinalTotalCost read this value when Items is empty, so their
                    // listeners are notified as well.
                    OnPropertyChanged(nameof(TotalCost));
                    OnPropertyChanged(nameof(FinalTotalCost));
                }
            }
        }
        private decimal _totalCostValue;

        [JsonIgnore]
        public decimal TotalCost
        {
            // Recomputed on each read. Nothing in this class raises an event when Items or
            // EstimateMarkupPercent change, so bindings refresh only when TotalCostValue changes
            // or OnPropertyChanged is called for this name.
            get
            {
                // Если есть состав расчетной сметы, считаем итог клиента от позиций.
                if (Items != null && Items.Count > 0)
                {
                    // Example: items with TotalCost 100000 and 50000 and a markup of 10 give
                    // 150000 × 1.10 = 165000; the division by 100m keeps the arithmetic in
                    // decimal.
                    return CostWithoutEstimateMarkup * (1 + EstimateMarkupPercent / 100m);
                }

                // With a null or empty Items list, the stored total is returned unchanged.
                return TotalCostValue;
            }
        }

        [JsonIgnore]
        [NotMapped]
        public decimal FinalTotalCost
        {
            get
            {
                // Uses the stored amounts, not the percentages: with TotalCost 165000, an
                // unforeseen amount of 3300 and a discount of 5000, the result is 163300.
                return TotalCost + UnforeseenExpensesAmount - DiscountAmount;
            }
        }

        /// <summary>
        /// Local time at construction; it is overwritten when the JSON carries the field.
        /// </summary>
        [JsonPropertyName("created_at")]
        public DateTime CreatedAt { get; set; } = DateTime.Now;

        [JsonPropertyName("updated_at")]
        public DateTime UpdatedAt { get; set; } = DateTime.Now;

        [JsonPropertyName("total_markup_amount")]
        public decimal TotalMarkupAmountValue { get; set; }

        /// <summary>
        /// Difference between the client total and the raw item cost: with TotalCost 165000 and
        /// item Cost summing to 120000, it is 45000. With no items BaseCost is 0, so the result
        /// equals TotalCostValue.
        /// </summary>
        [JsonIgnore]
        public decimal TotalMarkupAmount => TotalCost - BaseCost;

        [JsonPropertyName("items_count")]
        public int ItemsCount
        {
            get => _itemsCount;
            set
            {
                if (_itemsCount != value)
                {
                    _itemsCount = value;
                    OnPropertyChanged(nameof(ItemsCount));
                }
            }
        }
        private int _itemsCount;

        [JsonPropertyName("unforeseen_expenses_percent")]
        public decimal UnforeseenExpensesPercent
        {
            get => _unforeseenExpensesPercent;
            set
            {
                if (_unforeseenExpensesPercent != value)
                {
                    _unforeseenExpensesPercent = value;
                    OnPropertyChanged(nameof(UnforeseenExpensesPercent));
                    // FinalTotalCost reads only the amount, but this setter notifies its listeners
                    // too.
                    OnPropertyChanged(nameof(FinalTotalCost));
                }
            }
        }
        private decimal _unforeseenExpensesPercent;

        [JsonPropertyName("unforeseen_expenses_amount")]
        public decimal UnforeseenExpensesAmount
        {
            get => _unforeseenExpensesAmount;
            set
            {
                if (_unforeseenExpensesAmount != value)
                {
                    _unforeseenExpensesAmount = value;
                    OnPropertyChanged(nameof(UnforeseenExpensesAmount));
                    OnPropertyChanged(nameof(FinalTotalCost));
                }
            }
        }
        private decimal _unforeseenExpensesAmount;

        [JsonPropertyName("discount_percent")]
        public decimal DiscountPercent
        {
            get => _discountPercent;
            set
            {
                if (_discountPercent != value)
                {
                    _discountPercent = value;
                    OnPropertyChanged(nameof(DiscountPercent));
                    OnPropertyChanged(nameof(FinalTotalCost));
                }
            }
        }
        private decimal _discountPercent;

        [JsonPropertyName("discount_amount")]
        public decimal DiscountAmount
        {
            get => _discountAmount;
            set
            {
                if (_discountAmount != value)
                {
                    _discountAmount = value;
                    OnPropertyChanged(nameof(DiscountAmount));
                    OnPropertyChanged(nameof(FinalTotalCost));
                }
            }
        }
        private decimal _discountAmount;

        [JsonIgnore]
        [NotMapped]
        public int TotalServiceItems => Items?.Count(i => i.WorkItemId != null) ?? 0;

        /// <summary>
        /// Source for all computed totals; a non-empty list makes TotalCost ignore TotalCostValue.
        /// </summary>
        [JsonPropertyName("items")]
        public List<EstimateItem> Items { get; set; } = new();

        [JsonPropertyName("revision_comment")]
        public string RevisionComment
        {
            get => _revisionComment;
            set
            {
                if (_revisionComment != value)
                {
                    // A null value is stored as "", so the getter never returns null.
                    _revisionComment = value ?? "";
                    OnPropertyChanged(nameof(RevisionComment));
                }
            }
        }

        private string _revisionComment = "";

        [JsonPropertyName("status")]
        [JsonConverter(typeof(EstimateStatusJsonConverter))]
        public EstimateStatus Status
        {
            get => _status;
            set
            {
                if (_status != value)
                {
                    _status = value;
                    OnPropertyChanged(nameof(Status));
                }
            }
        }

        private EstimateStatus _status;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Public, so callers outside the class can raise a notification for any property name,
        /// including the computed totals.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        [JsonPropertyName("has_documents")]
        public bool HasDocuments
        {
            get => _hasDocuments;
            set
            {
                if (_hasDocuments != value)
                {
                    _hasDocuments = value;
                    OnPropertyChanged(nameof(HasDocuments));
                }
            }
        }

        private bool _hasDocuments;

        /// <summary>
        /// Kept separate from Items; none of the totals in this class read it.
        /// </summary>
        [JsonPropertyName("accounting_items_snapshot")]
        public List<EstimateItem> AccountingItemsSnapshot { get; set; } = new();

        [JsonPropertyName("has_pending_changes")]
        public bool HasPendingChanges
        {
            get => _hasPendingChanges;
            set
            {
                if (_hasPendingChanges != value)
                {
                    _hasPendingChanges = value;
                    OnPropertyChanged(nameof(HasPendingChanges));
                }
            }
        }

        private bool _hasPendingChanges;
    }
}
