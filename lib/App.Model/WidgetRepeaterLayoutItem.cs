namespace Welrodex.App.Model;

/// <summary>A container the composer can drop widgets into.</summary>
public class WidgetRepeaterLayoutItem : RepeaterLayoutItemBase
{
}
