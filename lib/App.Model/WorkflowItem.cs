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

    /// <summary>The value as text, as it was entered: a decimal or an amount unscaled, a date and time from its seconds; none if missing.</summary>
    public string GetString(string key) =>
        (Workflow?.Properties.FirstOrDefault(x => x.IsItemProperty() && x.Name.ToMemberCase() == key), GetRawValue(key)?.ToString()) switch
        {
            (FloatProperty property, { } raw) => new FloatProperty { Decimals = property.Decimals, Value = raw }.DecimalValue,
            (TimestampProperty, { } raw) when long.TryParse(raw, out var seconds) =>
                DateTimeOffset.FromUnixTimeSeconds(seconds).ToLocalTime().ToString("yyyy-MM-ddTHH:mm", System.Globalization.CultureInfo.InvariantCulture),
            (_, var raw) => raw
        };
}
