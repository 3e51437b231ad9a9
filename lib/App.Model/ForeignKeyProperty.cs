namespace Welrodex.App.Model;

/// <summary>The id of an item of another flow, the one at FlowUrl.</summary>
public class ForeignKeyProperty : IntegerProperty
{
    public ForeignKeyProperty() => Type = PropertyType.ForeignKey;

    public string FlowUrl { get; set; }
}
