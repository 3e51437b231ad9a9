/*
 * Polygon's wallet; shown and connected only while Polygon is the selected chain.
 */
namespace Welrodex.Lib.Shared.Blockchain;

/// <summary>The Polygon wallet.</summary>
public class Polygon : ChainWallet
{
    protected override Welrodex.Model.Blockchain Chain => Welrodex.Model.Blockchain.Polygon;
}
