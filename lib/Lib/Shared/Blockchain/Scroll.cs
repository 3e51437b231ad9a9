/*
 * Scroll's wallet; shown and connected only while Scroll is the selected chain.
 */
namespace Welrodex.Lib.Shared.Blockchain;

/// <summary>The Scroll wallet.</summary>
public class Scroll : ChainWallet
{
    protected override Welrodex.Model.Blockchain Chain => Welrodex.Model.Blockchain.Scroll;
}
