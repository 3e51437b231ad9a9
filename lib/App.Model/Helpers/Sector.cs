namespace Welrodex.App.Model.Helpers;

/// <summary>
/// A cell of a diagram: column X, row Y (-1 is the row of self links). A transition's arrow starts in
/// its cell and spans Span columns, leftwards when negative.
/// </summary>
public class Sector
{
    public int X { get; set; }
    public int Y { get; set; }
    public int Span { get; set; }
    public SectorType Type { get; set; }
    public string Text { get; set; }

    // workflow diagram
    public Transition Transition { get; set; }
    public State State { get; set; }
    /// <summary>The state right of this cell.</summary>
    public State NextState { get; set; }

    // dapp diagram
    public GroupTransition GroupTransition { get; set; }
    public Page Page { get; set; }
    public WidgetLayoutItem Widget { get; set; }
}
