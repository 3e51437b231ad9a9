/*
 * Evmos's wallet; shown and connected only while Evmos is the selected chain.
 */
namespace Welrodex.Lib.Shared.Blockchain;

/// <summary>The Evmos wallet.</summary>
public class Evmos : ChainWallet
{
    protected override Welrodex.Model.Blockchain Chain => Welrodex.Model.Blockchain.Evmos;
}
