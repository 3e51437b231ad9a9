using System.Text.Json.Serialization;

namespace Welrodex.App.Model;

/// <summary>A property of the workflow's object, or a parameter of a transition; Value holds it as text.</summary>
[JsonPolymorphic]
[JsonDerivedType(typeof(StringProperty), "String")]
[JsonDerivedType(typeof(AddressProperty), "Address")]
[JsonDerivedType(typeof(RestrictedAddressProperty), "RestrictedAddress")]
[JsonDerivedType(typeof(CallerAddressProperty), "CallerAddress")]
[JsonDerivedType(typeof(BlobProperty), "Blob")]
[JsonDerivedType(typeof(ImageProperty), "Image")]
[JsonDerivedType(typeof(NumericProperty), "Numeric")]
[JsonDerivedType(typeof(IntegerProperty), "Integer")]
[JsonDerivedType(typeof(EnumProperty), "Enum")]
[JsonDerivedType(typeof(ForeignKeyProperty), "ForeignKey")]
[JsonDerivedType(typeof(FloatProperty), "Float")]
[JsonDerivedType(typeof(MoneyProperty), "Money")]
[JsonDerivedType(typeof(TimestampProperty), "Timestamp")]
[JsonDerivedType(typeof(DateProperty), "Date")]
[JsonDerivedType(typeof(BooleanProperty), "Boolean")]
[JsonDerivedType(typeof(StructProperty), "Struct")]
public abstract class Property
{
    public string Name { get; set; }
    public string Value { get; set; }
    public PropertyType Type { get; set; }
    /// <summary>Not stored on the blockchain.</summary>
    public bool Transient { get; set; }
    /// <summary>Adds a finder method (getItemIdBy&lt;Name&gt;).</summary>
    public bool Unique { get; set; }
    /// <summary>A value of the workflow, not of an item (getter get&lt;Name&gt;).</summary>
    public bool IsGlobal { get; set; }
    public bool IsIndexed { get; set; }

    /// <summary>A value each item stores.</summary>
    public bool IsItemProperty() => !Transient && !IsGlobal;

    /// <summary>Sets the value from an input's value.</summary>
    public virtual void SetTypedValue(object value) => Value = value?.ToString();

    /// <summary>A value of the other can be passed for this one: it is of this one's kind (e.g. a foreign key for an integer).</summary>
    public virtual bool IsCompatibleWith(Property other) => other != null && GetType().IsInstanceOfType(other);
}
