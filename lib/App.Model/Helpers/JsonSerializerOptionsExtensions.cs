using System.Text.Json;

namespace Welrodex.App.Model.Helpers;

public static class JsonSerializerOptionsExtensions
{
    /// <summary>
    /// Options for the model's class hierarchies. The hierarchies declare themselves with
    /// [JsonPolymorphic]/[JsonDerivedType] on their base types, so only the reading of the type
    /// discriminator needs setting here: it may come anywhere in an object, not only first.
    /// </summary>
    public static JsonSerializerOptions ConfigureWelrodexInheritance(this JsonSerializerOptions options)
    {
        options.AllowOutOfOrderMetadataProperties = true;
        return options;
    }
}
