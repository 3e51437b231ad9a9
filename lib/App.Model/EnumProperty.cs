namespace Welrodex.App.Model;

/// <summary>One of EnumValues; its value is the index.</summary>
public class EnumProperty : IntegerProperty
{
    public EnumProperty() => Type = PropertyType.Enum;

    public IList<string> EnumValues { get; set; } = new List<string>();
}
