using System.Text.Json.Serialization;

namespace Welrodex.Model.Services;

/// <summary>
/// One chain in one kind (an "island", e.g. PolygonTestnet), read from networks.json. It is also handed to the
/// MyLib JS functions, which receive it camelCased: {island, chain, kind, gasPolicy, faucet, profileUrl, details}.
/// </summary>
public class Network
{
    public string Island => $"{Chain}{Kind}";

    [JsonConverter(typeof(JsonStringEnumConverter<Blockchain>))]
    public Blockchain Chain { get; set; }

    [JsonConverter(typeof(JsonStringEnumConverter<BlockchainKind>))]
    public BlockchainKind Kind { get; set; }

    /// <summary>The sponsor policy of gasless transactions; empty when the user pays gas.</summary>
    public string GasPolicy { get; set; }

    /// <summary>Where test funds can be had; empty on live networks.</summary>
    public string Faucet { get; set; }

    /// <summary>Base of social profile pages (NEAR); the wallet is appended.</summary>
    public string ProfileUrl { get; set; }

    public NetworkDetails Details { get; set; }

    private string Explorer => Details?.BlockExplorerUrls?.FirstOrDefault()?.TrimEnd('/');

    public string GetTopUpLink() => string.IsNullOrWhiteSpace(Faucet)
        ? string.Empty
        : $"<a href=\"{Faucet}\" target=\"_blank\">Top up the wallet</a>";

    public string CreateTransactionUrl(string txHash) => $"{Explorer}/tx/{txHash}";

    public string CreateExplorerUrl(string address) => $"{Explorer}/address/{address}";

    public string GetProfileUrl(string wallet) => $"{ProfileUrl}{wallet}";
}
