using System.Text.Json.Serialization;

namespace Welrodex.App.Model;

/// <summary>An uploaded file (Type File) or image (Type Image); Value is its blob id.</summary>
[JsonPolymorphic]
[JsonDerivedType(typeof(BlobProperty), "Blob")]
[JsonDerivedType(typeof(ImageProperty), "Image")]
public class BlobProperty : StringProperty
{
    public BlobProperty() => Type = PropertyType.File;

    /// <summary>Where uploaded files are served, {0} the blob id; the host sets it from the "BlobUrl" setting.</summary>
    public static string UrlFormat { get; set; } = "https://{0}.ipfs.w3s.link";

    public string GetUrl() => string.IsNullOrWhiteSpace(Value) ? null : string.Format(UrlFormat, Value);
}
