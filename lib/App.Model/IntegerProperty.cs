/*
 * Integer property that reads its text Value as a BigInteger, falling back to zero, so "1.5" or
 * null gives 0.
 */
using System.Numerics;
using System.Text.Json.Serialization;

namespace Welrodex.App.Model;

[JsonPolymorphic]
[JsonDerivedType(typeof(IntegerProperty), "Integer")]
[JsonDerivedType(typeof(EnumProperty), "Enum")]
[JsonDerivedType(typeof(ForeignKeyProperty), "ForeignKey")]
public class IntegerProperty : NumericProperty
{
    public IntegerProperty() => Type = PropertyType.Integer;

    [JsonIgnore]
    public BigInteger IntValue => BigInteger.TryParse(Value, out var value) ? value : BigInteger.Zero;
}
