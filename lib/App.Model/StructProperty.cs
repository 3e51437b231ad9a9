namespace Welrodex.App.Model;

/// <summary>A group of members passed as one parameter.</summary>
public class StructProperty : Property
{
    public IList<Property> Members { get; set; } = new List<Property>();
}
