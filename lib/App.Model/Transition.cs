using System.Text.Json.Serialization;

namespace Welrodex.App.Model;

/// <summary>A method of the workflow moving an item from a state (none: creating it) to another.</summary>
public class Transition
{
    public string Name { get; set; }
    public string Description { get; set; }
    public string InputType { get; set; }
    public string QualifierType { get; set; }
    public string QualifierName { get; set; }
    /// <summary>None for the transition creating a new item.</summary>
    public State FromState { get; set; }
    public State ToState { get; set; }
    /// <summary>The parameters.</summary>
    public IList<Property> Properties { get; set; } = new List<Property>();
    public IList<Payment> Payment { get; set; } = new List<Payment>();
    public AccessRight AccessRight { get; set; } = new OpenAccessRight();
    public IList<PropertyCalculation> Validations { get; set; } = new List<PropertyCalculation>();
    public IList<PropertyCalculation> Calculations { get; set; } = new List<PropertyCalculation>();
    public IList<TransitionEvent> Events { get; set; } = new List<TransitionEvent>();
    /// <summary>Calls to other flows.</summary>
    public IList<TransitionMap> Rpc { get; set; } = new List<TransitionMap>();

    /// <summary>The name as used in html ids.</summary>
    [JsonIgnore]
    public string Identifier => Name.ToMemberCase();

    /// <summary>A transition of an existing item staying in its state and writing nothing: no parameters, payments, calculations, events or calls.</summary>
    public bool IsOffChainTransition() =>
        FromState != null && ToState?.GetState() == FromState && !Properties.Any() && !Payment.Any()
        && !Calculations.Any() && !Events.Any() && !Rpc.Any();
}
