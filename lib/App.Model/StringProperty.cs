/*
 * Plain text property and the base of the address, blob and image properties, whose JSON
 * discriminators cover those subtypes.
 */
using System.Text.Json.Serialization;

namespace Welrodex.App.Model;

[JsonPolymorphic]
[JsonDerivedType(typeof(StringProperty), "String")]
[JsonDerivedType(typeof(AddressProperty), "Address")]
[JsonDerivedType(typeof(RestrictedAddressProperty), "RestrictedAddress")]
[JsonDerivedType(typeof(CallerAddressProperty), "CallerAddress")]
[JsonDerivedType(typeof(BlobProperty), "Blob")]
[JsonDerivedType(typeof(ImageProperty), "Image")]
public class StringProperty : Property
{
    /// <summary>
    /// Default Type; ToProperty replaces it for HtmlText or UnlimitedText.
    /// </summary>
    public StringProperty() => Type = PropertyType.Text;
}
