using System.ComponentModel;

namespace Welrodex.Model;

/// <summary>The network of a chain: test or live. Evm marks a copy not yet deployed anywhere.</summary>
public enum BlockchainKind
{
    Testnet,
    Mainnet,
    [Description("EVM")] Evm
}
