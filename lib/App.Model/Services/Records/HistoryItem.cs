namespace Welrodex.App.Model.Services.Records;

/// <summary>An entry of an item's history (API "Workflow/ItemHistory"): who ran which transition, when.</summary>
public class HistoryItem
{
    public string TxHash { get; set; }
    public DateTimeOffset Time { get; set; }
    public string From { get; set; }
    public string Method { get; set; }
}
