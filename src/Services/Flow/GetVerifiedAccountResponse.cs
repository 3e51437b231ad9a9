/*
 * Holds a verified-account reply: error text, the account and its signature.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Welrodex.Client.Lib.Services.Flow;

public class GetVerifiedAccountResponse
{
    public string error { get; set; }
    public string account { get; set; }
    public string signature { get; set; }
}
