/*
 * Redbelly's wallet; shown and connected only while Redbelly is the selected chain.
 */
namespace Welrodex.Lib.Shared.Blockchain;

/// <summary>The Redbelly wallet.</summary>
public class Redbelly : ChainWallet
{
    protected override Welrodex.Model.Blockchain Chain => Welrodex.Model.Blockchain.Redbelly;
}
