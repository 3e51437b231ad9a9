namespace Welrodex.App.Model;

/// <summary>A standard property offered to every workflow; read-only ones every workflow has.</summary>
public class PropertyDefinition
{
    public string Name { get; set; }
    public string Description { get; set; }
    public PropertyType Type { get; set; }
    /// <summary>Not yet available ("soon").</summary>
    public bool IsActive { get; set; } = true;
    /// <summary>Cannot be removed.</summary>
    public bool IsReadOnly { get; set; }
}
