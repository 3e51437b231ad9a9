/*
 * Aurora's wallet; shown and connected only while Aurora is the selected chain.
 */
namespace Welrodex.Lib.Shared.Blockchain;

/// <summary>The Aurora wallet.</summary>
public class Aurora : ChainWallet
{
    protected override Welrodex.Model.Blockchain Chain => Welrodex.Model.Blockchain.Aurora;
}
