/*
 * Binance's wallet; shown and connected only while Binance is the selected chain.
 */
namespace Welrodex.Lib.Shared.Blockchain;

/// <summary>The Binance wallet.</summary>
public class Binance : ChainWallet
{
    protected override Welrodex.Model.Blockchain Chain => Welrodex.Model.Blockchain.Binance;
}
