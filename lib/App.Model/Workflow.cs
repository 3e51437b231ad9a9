using System.Text.Json.Serialization;
using Welrodex.Model;

namespace Welrodex.App.Model;

/// <summary>A workflow: an object with properties moving through states by transitions.</summary>
public class Workflow
{
    public string ProjectName { get; set; }
    public string ObjectName { get; set; }
    /// <summary>Equals the Url of its metadata.</summary>
    public string Url { get; set; }
    /// <summary>Every workflow has an "Id" property.</summary>
    public IList<Property> Properties { get; set; } = new List<Property>();
    public IList<State> States { get; set; } = new List<State>();
    public IList<Transition> Transitions { get; set; } = new List<Transition>();
    /// <summary>None means the chain's native currency.</summary>
    public Currency Currency { get; set; }
    public bool IsUpgradeable { get; set; }
    /// <summary>The ItemIds of the standards implemented.</summary>
    public IList<string> Interfaces { get; set; } = new List<string>();
    public IList<string> Dependencies { get; set; } = new List<string>();

    [JsonIgnore]
    public bool IsNativeCurrency => Currency == null || Currency.IsNative;

    /// <summary>The flows this one refers to, set by SetRelated.</summary>
    [JsonIgnore]
    public IList<Workflow> Related { get; private set; } = new List<Workflow>();

    public Property FindProperty(string name) => Properties.FirstOrDefault(x => x.Name == name);

    /// <summary>The property of a definition, its name compared ignoring case and spaces.</summary>
    public Property FindProperty(PropertyDefinition definition) =>
        Properties.FirstOrDefault(x => string.Equals(x.Name?.ToMemberCase(), definition.Name.ToMemberCase(), StringComparison.OrdinalIgnoreCase));

    /// <summary>The urls of the other flows referred to by foreign keys, access rights and calls.</summary>
    public IEnumerable<string> GetRelated() =>
        Properties.OfType<ForeignKeyProperty>().Select(x => x.FlowUrl)
            .Concat(Transitions.Select(x => x.AccessRight).OfType<WorkflowAccessRight>().Select(x => x.FlowUrl))
            .Concat(Transitions.SelectMany(x => x.Rpc).Select(x => x.ExternalWorkflow?.Url))
            .Where(x => !string.IsNullOrWhiteSpace(x) && x != Url)
            .Distinct();

    public void SetRelated(IList<Workflow> related) => Related = related;

    /// <summary>The Id of the state the item is in; none for a new item (no status yet), whose transitions are the creating ones.</summary>
    public int? GetActiveStatus(WorkflowItem item) =>
        int.TryParse(item?.GetString("status"), out var status) ? status : null;

    /// <summary>Copies the values of the item (none clears them) into the properties; a decimal's Value stays scaled.</summary>
    public void SetPropertyValues(WorkflowItem item)
    {
        foreach (var property in Properties)
            property.Value = property is FloatProperty ? item?.GetRawValue(property.Name.ToMemberCase())?.ToString() : item?.GetString(property.Name.ToMemberCase());
    }
}
