using System.ComponentModel;

namespace Welrodex.App.Model;

/// <summary>The kinds of property offered to the user; the description is what the editor shows.</summary>
public enum PropertyType
{
    Text,
    [Description("Whole number")] Integer,
    [Description("Decimal number")] Decimal,
    [Description("Date and time")] DateTime,
    [Description("List of values")] Enum,
    Date,
    Money,
    [Description("User")] Address,
    [Description("Yes/No")] Boolean,
    File,
    Image,
    [Description("Link to other flow")] ForeignKey,
    [Description("Html text")] HtmlText,
    [Description("Unlimited text")] UnlimitedText
}
