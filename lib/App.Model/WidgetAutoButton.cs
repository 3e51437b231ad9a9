namespace Welrodex.App.Model;

/// <summary>One button for each chosen transition of the widget's workflow.</summary>
public class WidgetAutoButton : WidgetButton
{
    public List<GroupTransition> GroupTransitions { get; set; } = new();

    public override IEnumerable<GroupTransition> GetGroupTransitions() => GroupTransitions;

    public override WidgetButton Clone() => new WidgetAutoButton { Title = Title };
}
