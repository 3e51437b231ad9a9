/*
 * NEAR's wallet; shown and connected only while NEAR is the selected chain.
 */
namespace Welrodex.Lib.Shared.Blockchain;

/// <summary>The NEAR wallet.</summary>
public class Near : ChainWallet
{
    protected override Welrodex.Model.Blockchain Chain => Welrodex.Model.Blockchain.NEAR;
}
