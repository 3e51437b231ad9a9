using System.Text.Json.Serialization;

namespace Welrodex.App.Model;

/// <summary>A navigation button (e.g. an item click): one group transition without a workflow transition, holding its tasks.</summary>
public class WidgetLoadButton : WidgetButton
{
    public GroupTransition GroupTransition { get; set; } = new();

    /// <summary>Foreign key property whose value the button loads (not persisted).</summary>
    [JsonIgnore]
    public ForeignKeyProperty ForeignKeyId { get; set; }

    public override IEnumerable<GroupTransition> GetGroupTransitions() => new[] { GroupTransition };

    public override WidgetButton Clone() => new WidgetLoadButton { Title = Title };
}
