/*
 * Describes a compile job in JSON, with attributes for both System.Text.Json and Newtonsoft so
 * either serializer writes the same snake_case names. The SDK version defaults to "develop".
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Welrodex.Client.Lib.Services.Flow;

public class CompileRequest
{
    private string _entrypoint;
    [JsonPropertyName("entrypoint")]
    [JsonProperty("entrypoint")]
    public string Entrypoint
    {
        // Without an explicit entrypoint, the getter falls back to the first key Files enumerates,
        // or to null if Files is empty. Setting null brings back this fallback.
        get { return _entrypoint ?? Files.Keys.FirstOrDefault(); }
        set { _entrypoint = value; }
    }

    [JsonPropertyName("sdk_version")]
    [JsonProperty("sdk_version")]
    public string SdkVersion { get; set; } = "develop";

    [JsonPropertyName("files")]
    [JsonProperty("files")]
    public IDictionary<string, string> Files { get; set; } = new Dictionary<string, string>();

    [JsonPropertyName("dependencies")]
    [JsonProperty("dependencies")]
    public IDictionary<string, string> Dependencies { get; set; } = new Dictionary<string, string>();
}
