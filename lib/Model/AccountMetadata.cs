using Welrodex.Model.Helpers;

namespace Welrodex.Model;

/// <summary>A document of an account: a contract, a dapp or a deployment, each on a chain and a network kind.</summary>
public class AccountMetadata
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public Blockchain SelectedChain { get; set; }
    public BlockchainKind SelectedBlockchainKind { get; set; }

    /// <summary>The contract address on each network kind: testnet and mainnet addresses are kept separately.</summary>
    public Dictionary<BlockchainKind, string> Addresses { get; set; } = new();

    /// <summary>The network key of the selected chain on the kind, e.g. "PolygonTestnet".</summary>
    public string GetIsland(BlockchainKind kind) => $"{SelectedChain}{kind}";

    public string GetAddress(BlockchainKind kind) => Addresses.TryGetValue(kind, out var address) ? address : null;

    public void SetAddress(BlockchainKind kind, string address) => Addresses[kind] = address;

    /// <summary>The tag text telling the network kind, e.g. "Testnet".</summary>
    public string GetDeploymentKindSummary() => SelectedBlockchainKind.GetEnumDescription();
}
