namespace Welrodex.App.Model;

/// <summary>A container laying out its children in a row or a column.</summary>
public abstract class RepeaterLayoutItemBase : LayoutItem
{
    public LayoutItemDirection Direction { get; set; }
    public List<LayoutItem> Children { get; set; } = new();
}
