using System.Text.Json.Serialization;

namespace Welrodex.App.Model;

/// <summary>A button slot of a widget, holding the group transitions it runs.</summary>
[JsonPolymorphic]
[JsonDerivedType(typeof(WidgetAutoButton), "Auto")]
[JsonDerivedType(typeof(WidgetLoadButton), "Load")]
public abstract class WidgetButton
{
    public string Title { get; set; }

    public abstract IEnumerable<GroupTransition> GetGroupTransitions();

    /// <summary>A fresh copy (the registry hands out copies).</summary>
    public abstract WidgetButton Clone();
}
