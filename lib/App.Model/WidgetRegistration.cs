using System.ComponentModel;

namespace Welrodex.App.Model;

/// <summary>A kind of widget (from the registry) and, once placed, its settings.</summary>
public class WidgetRegistration
{
    /// <summary>Unique per placed widget.</summary>
    public string Id { get; set; } = Guid.NewGuid().ToString();

    /// <summary>Registry key; also the name of the widget's picture.</summary>
    public string Key { get; set; }
    public string Name { get; set; }

    /// <summary>Name of the widget component.</summary>
    public string Type { get; set; }

    public IList<WidgetButton> Buttons { get; set; } = new List<WidgetButton>();
    public IList<WidgetInput> Inputs { get; set; } = new List<WidgetInput>();

    /// <summary>Only items in these states are shown; none means all.</summary>
    public IList<string> States { get; set; } = new List<string>();

    /// <summary>Only these properties are shown; none means all.</summary>
    public IList<string> Properties { get; set; } = new List<string>();

    /// <summary>A fresh copy with a new id, for placing on a page.</summary>
    public WidgetRegistration CloneNew() => new()
    {
        Key = Key,
        Name = Name,
        Type = Type,
        Buttons = Buttons.Select(x => x.Clone()).ToList(),
        Inputs = Inputs.Select(x => new WidgetInput { Key = x.Key, Value = x.Value, IsMultiLine = x.IsMultiLine }).ToList(),
        States = States.ToList(),
        Properties = Properties.ToList()
    };

    public T GetInputOrDefault<T>(string key, T defaultValue)
    {
        var value = Inputs.FirstOrDefault(x => x.Key == key)?.Value;
        if (value == null) return defaultValue;
        try
        {
            return (T)TypeDescriptor.GetConverter(typeof(T)).ConvertFromInvariantString(value)!;
        }
        catch (Exception)
        {
            return defaultValue;
        }
    }
}
