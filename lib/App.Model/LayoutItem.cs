using System.Text.Json.Serialization;

namespace Welrodex.App.Model;

/// <summary>An element of a page layout: a widget or a container of items.</summary>
[JsonPolymorphic]
[JsonDerivedType(typeof(Page), "Page")]
[JsonDerivedType(typeof(RepeaterLayoutItem), "Repeater")]
[JsonDerivedType(typeof(WidgetRepeaterLayoutItem), "WidgetRepeater")]
[JsonDerivedType(typeof(WidgetLayoutItem), "Widget")]
public abstract class LayoutItem
{
}
