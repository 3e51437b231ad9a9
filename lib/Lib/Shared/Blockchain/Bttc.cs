/*
 * BTTC's wallet; shown and connected only while BTTC is the selected chain.
 */
namespace Welrodex.Lib.Shared.Blockchain;

/// <summary>The BTTC wallet.</summary>
public class Bttc : ChainWallet
{
    protected override Welrodex.Model.Blockchain Chain => Welrodex.Model.Blockchain.BTTC;
}
