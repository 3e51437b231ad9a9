namespace Welrodex.App.Model;

/// <summary>A plain container of layout items.</summary>
public class RepeaterLayoutItem : RepeaterLayoutItemBase
{
}
