/*
 * Receives a single-item reply from the JavaScript bridge: error text or item JSON.
 */
namespace Welrodex.Client.Lib.Services.Flow;

public class GetItemResponse
{
    public string error { get; set; }
    public string item { get; set; }
}
