/*
 * Ethereum's wallet; shown and connected only while Ethereum is the selected chain.
 */
namespace Welrodex.Lib.Shared.Blockchain;

/// <summary>The Ethereum wallet.</summary>
public class Ethereum : ChainWallet
{
    protected override Welrodex.Model.Blockchain Chain => Welrodex.Model.Blockchain.Ethereum;
}
