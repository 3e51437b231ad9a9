/*
 * Maps a JSON deploy reply whose "item" key fills Destination, alongside an error text.
 */
using System.Text.Json.Serialization;

namespace Welrodex.Client.Lib.Services.Flow;

public class DeployResponse
{
    [JsonPropertyName("error")]
    public string Error { get; set; }
    
    [JsonPropertyName("item")]
    public string Destination { get; set; }
}
