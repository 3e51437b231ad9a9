/*
 * Receives a list reply from the JavaScript bridge: error text or items JSON.
 */
namespace Welrodex.Client.Lib.Services.Flow;

public class GetLatestResponse
{
    public string error { get; set; }
    public string items { get; set; }
}
