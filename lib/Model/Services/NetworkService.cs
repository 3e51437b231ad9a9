using System.Globalization;
using System.Text.Json;
using Welrodex.App.Model;

namespace Welrodex.Model.Services;

/// <summary>The networks of every chain and kind, read from networks.json (shipped in this assembly).</summary>
public class NetworkService
{
    private readonly List<Network> _networks;

    public NetworkService()
    {
        using var stream = typeof(NetworkService).Assembly.GetManifestResourceStream("Welrodex.Model.Services.networks.json")!;
        _networks = JsonSerializer.Deserialize<List<Network>>(stream) ?? new();
    }

    /// <summary>The network of an island such as "PolygonTestnet"; null when there is none.</summary>
    public Network GetNetwork(string island) =>
        _networks.FirstOrDefault(x => string.Equals(x.Island, island, StringComparison.OrdinalIgnoreCase));

    /// <summary>The network of a wallet's chain id, given in hex ("0x89") or decimal ("137").</summary>
    public Network GetNetworkById(string chainId)
    {
        var id = ParseChainId(chainId);
        return _networks.FirstOrDefault(x => string.Equals(x.Details?.ChainId, chainId, StringComparison.OrdinalIgnoreCase)
                                             || (id != null && ParseChainId(x.Details?.ChainId) == id));
    }

    /// <summary>The native currency of the chain in that kind.</summary>
    public IEnumerable<Currency> GetCurrencies(Blockchain chain, BlockchainKind kind)
    {
        var native = GetNetwork($"{chain}{kind}")?.Details?.NativeCurrency;
        return native == null
            ? Enumerable.Empty<Currency>()
            : new[] { new Currency(native.Name, native.Symbol, string.Empty, native.Decimals) };
    }

    /// <summary>The symbol prices of the workflow are shown in: its token, else the chain's coin.</summary>
    public string GetPriceCharacter(Workflow workflow, WorkflowMetadata metadata)
    {
        if (workflow?.IsNativeCurrency == false && workflow.Currency != null)
            return workflow.Currency.Symbol;
        return metadata == null
            ? string.Empty
            : GetCurrencies(metadata.SelectedChain, metadata.SelectedBlockchainKind).FirstOrDefault()?.Symbol ?? string.Empty;
    }

    private static long? ParseChainId(string chainId)
    {
        if (string.IsNullOrWhiteSpace(chainId)) return null;
        if (chainId.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            return long.TryParse(chainId[2..], NumberStyles.HexNumber, null, out var hex) ? hex : null;
        return long.TryParse(chainId, out var dec) ? dec : null;
    }
}
