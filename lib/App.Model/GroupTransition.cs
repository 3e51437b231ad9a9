using System.Text.Json.Serialization;

namespace Welrodex.App.Model;

/// <summary>A dapp button: a workflow transition (if any) plus the tasks run after it.</summary>
public class GroupTransition
{
    private Transition _transition;

    public GroupTransition()
    {
    }

    public GroupTransition(Transition transition)
    {
        Transition = transition;
    }

    public string Id { get; set; } = Guid.NewGuid().ToString();

    /// <summary>Name of <see cref="Transition"/>; persisted, the transition is linked again on load.</summary>
    public string TransitionName { get; set; }

    [JsonIgnore]
    public Transition Transition
    {
        get => _transition;
        set
        {
            _transition = value;
            if (value != null) TransitionName = value.Name;
        }
    }

    /// <summary>Button text.</summary>
    public string Label { get; set; }

    public List<GroupTask> Tasks { get; set; } = new();
}
