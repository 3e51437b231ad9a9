/*
 * Member-less base of numeric properties whose JSON discriminators let deserialising through this
 * type restore the Integer, Float, Money or Timestamp subtype.
 */
using System.Text.Json.Serialization;

namespace Welrodex.App.Model;

[JsonPolymorphic]
[JsonDerivedType(typeof(NumericProperty), "Numeric")]
[JsonDerivedType(typeof(IntegerProperty), "Integer")]
[JsonDerivedType(typeof(EnumProperty), "Enum")]
[JsonDerivedType(typeof(ForeignKeyProperty), "ForeignKey")]
[JsonDerivedType(typeof(FloatProperty), "Float")]
[JsonDerivedType(typeof(MoneyProperty), "Money")]
[JsonDerivedType(typeof(TimestampProperty), "Timestamp")]
public class NumericProperty : Property
{
}
