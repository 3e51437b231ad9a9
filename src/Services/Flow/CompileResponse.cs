/*
 * Holds a compile result under the same JSON names for either serializer: a status, an optional
 * error type, the captured output streams and the wasm contract text.
 */
using System.Text.Json.Serialization;
using Newtonsoft.Json;

namespace Welrodex.Client.Lib.Services.Flow;

public class CompileResponse
{
    [JsonPropertyName("status")]
    [JsonProperty("status")]
    public CompileStatus Status { get; set; }

    [JsonPropertyName("error_type")]
    [JsonProperty("error_type")]
    public CompileErrorType? ErrorType { get; set; }

    [JsonPropertyName("stdout")]
    [JsonProperty("stdout")]
    public string StdOut { get; set; }

    [JsonPropertyName("stderr")]
    [JsonProperty("stderr")]
    public string StdErr { get; set; }

    [JsonPropertyName("wasm_contract")]
    [JsonProperty("wasm_contract")]
    public string WasmContract { get; set; }
}
