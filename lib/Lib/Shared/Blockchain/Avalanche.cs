/*
 * Avalanche's wallet; shown and connected only while Avalanche is the selected chain.
 */
namespace Welrodex.Lib.Shared.Blockchain;

/// <summary>The Avalanche wallet.</summary>
public class Avalanche : ChainWallet
{
    protected override Welrodex.Model.Blockchain Chain => Welrodex.Model.Blockchain.Avalanche;
}
