namespace Welrodex.App.Model;

/// <summary>A text setting of a widget.</summary>
public class WidgetInput
{
    public string Key { get; set; }
    public string Value { get; set; }
    public bool IsMultiLine { get; set; }
}
