/*
 * Maps a PropertyType chosen in the editor to a new Property object, and to the HTML input type
 * and step used to edit it. The named ToProperty overload builds through the unnamed one and then
 * sets Name.
 */
using Welrodex.Model;

namespace Welrodex.App.Model;

public static class PropertyTypeExtensions
{
    /// <summary>A new property of the type, named.</summary>
    public static Property ToProperty(this PropertyType type, string name, Currency currency = null, WorkflowFeatures features = null)
    {
        // Name is set here, after creation, because no constructor used by the other overload
        // takes one.
        var property = type.ToProperty(currency, features);
        property.Name = name;
        return property;
    }

    /// <summary>A new property of the type; money is of the currency.</summary>
    public static Property ToProperty(this PropertyType type, Currency currency, WorkflowFeatures features)
    {
        // Types without their own class, such as Text, HtmlText and UnlimitedText, fall through to
        // StringProperty; Money takes its Decimals from the currency when one is given.
        Property property = type switch
        {
            PropertyType.Integer => new IntegerProperty(),
            PropertyType.Decimal => new FloatProperty(),
            PropertyType.DateTime => new TimestampProperty(),
            PropertyType.Enum => new EnumProperty(),
            PropertyType.Date => new DateProperty(),
            PropertyType.Money => new MoneyProperty(currency, features),
            PropertyType.Address => new AddressProperty(),
            PropertyType.Boolean => new BooleanProperty(),
            PropertyType.File => new BlobProperty(),
            PropertyType.Image => new ImageProperty(),
            PropertyType.ForeignKey => new ForeignKeyProperty(),
            _ => new StringProperty()
        };
        // Overrides the Type each constructor set, so the requested kind survives: HtmlText gives
        // a StringProperty whose Type is HtmlText, not Text.
        property.Type = type;
        return property;
    }

    /// <summary>The type of the html input editing it.</summary>
    public static string ToInputType(this PropertyType type) => type switch
    {
        PropertyType.Integer or PropertyType.Decimal or PropertyType.Money or PropertyType.ForeignKey => "number",
        PropertyType.DateTime => "datetime-local",
        PropertyType.Date => "date",
        PropertyType.Boolean => "checkbox",
        PropertyType.File or PropertyType.Image => "file",
        _ => "text"
    };

    /// <summary>The step of a number input; none for other inputs.</summary>
    public static string ToInputStep(this PropertyType type) => type switch
    {
        PropertyType.Integer or PropertyType.ForeignKey => "1",
        PropertyType.Decimal or PropertyType.Money => "any",
        _ => null
    };
}
