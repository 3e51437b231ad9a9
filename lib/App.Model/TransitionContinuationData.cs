namespace Welrodex.App.Model;

/// <summary>What to continue with after the wallet returns from signing a transition.</summary>
public class TransitionContinuationData
{
    public string PageTitle { get; set; }
    public string WidgetId { get; set; }
    public string GroupTransitionId { get; set; }
    public int? ItemId { get; set; }
}
