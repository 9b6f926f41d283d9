/*
 * Row of an estimate tree view, linked through Parent and Children. Its costs are stored rather
 * than computed, and it can refer to an underlying EstimateItem.
 */
using System.Collections.ObjectModel;

namespace IxneNia.Models.Estimates;

public class EstimateTreeRow
{
    public EstimateRowType Type { get; set; } 
    public string Title { get; set; } = "";        
    public string ResourceType { get; set; } = "";
    public int Level { get; set; }                 // уровень в дереве
    public decimal MarkupPercent { get; set; }     // наценка

    public ObservableCollection<EstimateTreeRow> Children { get; set; } = new();

    public EstimateItem? Item { get; set; } 

    public EstimateTreeRow? Parent { get; set; }

    public decimal Cost { get; set; }      
    public decimal TotalCost { get; set; } 
}
