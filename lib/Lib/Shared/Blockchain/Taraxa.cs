/*
 * Taraxa's wallet; shown and connected only while Taraxa is the selected chain.
 */
namespace Welrodex.Lib.Shared.Blockchain;

/// <summary>The Taraxa wallet.</summary>
public class Taraxa : ChainWallet
{
    protected override Welrodex.Model.Blockchain Chain => Welrodex.Model.Blockchain.Taraxa;
}
