/*
 * A yes/no property kept in the string Value; BoolValue reads anything but a parsable "true" as
 * false.
 */
using System.Text.Json.Serialization;

namespace Welrodex.App.Model;

public class BooleanProperty : Property
{
    public BooleanProperty() => Type = PropertyType.Boolean;

    [JsonIgnore]
    public bool BoolValue
    {
        get => bool.TryParse(Value, out var value) && value;
        set => Value = value.ToString();
    }
}
