/*
 * Asks the chain service when a subscription ends and returns that time as a DateTimeOffset. The
 * base class is given the "ChainAPI" and "ChainServiceEndpoint" names, and GetJson sends the
 * "subscription" request with the caller's authentication result and an "island" key/value pair.
 * DateTimeOffset.MinValue stands for both a null response and any failure.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Blazored.LocalStorage;
using Microsoft.Extensions.Configuration;
using Welrodex.App.Model.Helpers;
using Welrodex.Lib.Helpers;

namespace Welrodex.Client.Lib.Helpers;

public class CacheKey
{
    public CacheKey(string id, string url)
    {
        Id = id;
        Url = url;
    }

    public string Id { get; set; }
    public string Url { get; set; }
}

public class SubscriptionResult
{
    [JsonPropertyName("island")]
    public string Island { get; set; }
    [JsonPropertyName("validUntil")]
    public long ValidUntil { get; set; }
}

public class ChainServiceClient : ServiceClientBase
{
    public ChainServiceClient(IHttpClientFactory httpClientFactory, IConfiguration configuration, ILocalStorageService localStorage) : base(httpClientFactory, configuration, localStorage, "ChainAPI", "ChainServiceEndpoint")
    {
    }

    public async Task<DateTimeOffset> UpdateSubscriptionExpiry(AuthenticationResult authenticationResult, string island)
    {
        try
        {
            var response = await GetJson<SubscriptionResult>("subscription", authenticationResult, new JsonSerializerOptions().ConfigureWelrodexInheritance(), (key: "island", val: island));
            if (response == null)
            {
                return DateTimeOffset.MinValue;
            }
            // ValidUntil is read as Unix seconds, so 0 maps to the Unix epoch and 3600 maps to one
            // hour after it.
            return DateTimeOffset.FromUnixTimeSeconds(response.ValidUntil);
        }
        catch
        {
            return DateTimeOffset.MinValue;
        }
    }
}
