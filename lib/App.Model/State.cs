using System.Text.Json.Serialization;

namespace Welrodex.App.Model;

/// <summary>A state of the workflow's object; a transition goes to a State or a ConditionalState.</summary>
[JsonPolymorphic]
[JsonDerivedType(typeof(State), "State")]
[JsonDerivedType(typeof(ConditionalState), "ConditionalState")]
public class State
{
    public int Id { get; set; }
    public string Name { get; set; }
    /// <summary>The user owning items in this state.</summary>
    public AddressProperty Owner { get; set; }

    /// <summary>The state a transition to this one ends in.</summary>
    public virtual State GetState() => this;
}
