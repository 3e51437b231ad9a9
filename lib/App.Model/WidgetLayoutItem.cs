using System.Text.Json.Serialization;

namespace Welrodex.App.Model;

/// <summary>A widget placed on a page, bound to one of the dapp's workflows.</summary>
public class WidgetLayoutItem : LayoutItem
{
    private Workflow _workflow;

    public WidgetRegistration Widget { get; set; }

    /// <summary>Url of <see cref="Workflow"/>; persisted, the workflow is linked again on load.</summary>
    public string WorkflowUrl { get; set; }

    [JsonIgnore]
    public Workflow Workflow
    {
        get => _workflow;
        set
        {
            _workflow = value;
            WorkflowUrl = value?.Url;
        }
    }

    [JsonIgnore]
    public WorkflowMetadata WorkflowMetadata { get; set; }

    public IEnumerable<GroupTransition> GetGroupTransitions() =>
        Widget?.Buttons.SelectMany(b => b.GetGroupTransitions()) ?? Enumerable.Empty<GroupTransition>();

    private GroupTransition LoadButtonTransition =>
        Widget?.Buttons.OfType<WidgetLoadButton>().FirstOrDefault()?.GetGroupTransitions().FirstOrDefault();

    /// <summary>The page the load button opens.</summary>
    public Page GetLoadButtonLink() => LoadButtonTransition?.Tasks.OfType<OpenPageTask>().FirstOrDefault(x => x.Page != null)?.Page;

    /// <summary>The load button's caption.</summary>
    public string GetLoadButtonText() => LoadButtonTransition?.Label;
}
