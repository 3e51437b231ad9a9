namespace Welrodex.App.Model.Services.Records;

/// <summary>An entry of an item's history (API "Workflow/ItemHistory"); no part of it is read by the client yet.</summary>
public class HistoryItem
{
}
