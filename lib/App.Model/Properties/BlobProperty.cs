using System.Text.Json.Serialization;

namespace Welrodex.App.Model;

/// <summary>An uploaded file (Type File) or image (Type Image); Value is its blob id.</summary>
[JsonPolymorphic]
[JsonDerivedType(typeof(BlobProperty), "Blob")]
[JsonDerivedType(typeof(ImageProperty), "Image")]
public class BlobProperty : StringProperty
{
    public BlobProperty() => Type = PropertyType.File;

    public string GetUrl() => string.IsNullOrWhiteSpace(Value) ? null : $"https://{Value}.ipfs.w3s.link";
}
