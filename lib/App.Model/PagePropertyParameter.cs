namespace Welrodex.App.Model;

/// <summary>An argument of a page property's method, taken from another page property.</summary>
public class PagePropertyParameter
{
    public string Name { get; set; }
    public PropertyType Type { get; set; }
    public string PagePropertyName { get; set; }
}
