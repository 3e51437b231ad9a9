using System.Dynamic;

namespace Welrodex.App.Model;

/// <summary>An item of a workflow as read from its contract: any keys (e.g. "id", "status", member-cased property names).</summary>
public class WorkflowItem : DynamicObject
{
    private readonly Dictionary<string, object> _values = new();

    public WorkflowItem()
    {
    }

    public WorkflowItem(Workflow workflow)
    {
        Workflow = workflow;
    }

    [Newtonsoft.Json.JsonIgnore, System.Text.Json.Serialization.JsonIgnore]
    public Workflow Workflow { get; set; }

    public override bool TrySetMember(SetMemberBinder binder, object value)
    {
        _values[binder.Name] = value;
        return true;
    }

    public override bool TryGetMember(GetMemberBinder binder, out object result) => _values.TryGetValue(binder.Name, out result);

    public override IEnumerable<string> GetDynamicMemberNames() => _values.Keys;

    public object GetRawValue(string key) => _values.TryGetValue(key, out var value) ? value : null;

    /// <summary>The value as text; none if missing.</summary>
    public string GetString(string key) => GetRawValue(key)?.ToString();
}
