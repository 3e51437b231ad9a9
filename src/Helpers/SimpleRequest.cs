/*
 * Maps a JSON "success" flag onto a bool, which stays false when the field is absent.
 */
using System.Text.Json.Serialization;

namespace Welrodex.Client.Lib.Helpers;

public class SimpleRequest
{
    [JsonPropertyName("success")]
    public bool Success { get; set; }
}
