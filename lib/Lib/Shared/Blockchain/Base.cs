/*
 * Base's wallet; shown and connected only while Base is the selected chain.
 */
namespace Welrodex.Lib.Shared.Blockchain;

/// <summary>The Base wallet.</summary>
public class Base : ChainWallet
{
    protected override Welrodex.Model.Blockchain Chain => Welrodex.Model.Blockchain.Base;
}
