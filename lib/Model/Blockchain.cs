using System.ComponentModel;

namespace Welrodex.Model;

/// <summary>
/// The chains a contract can be deployed to; the first is the default of new metadata. None, Unknown and
/// Abstract mean "no chain chosen".
/// </summary>
public enum Blockchain
{
    Polygon,
    NEAR,
    Aurora,
    Taraxa,
    [Description("Redbelly Network")] Redbelly,
    Ethereum,
    Scroll,
    Avalanche,
    Evmos,
    Base,
    [Description("BitTorrent Chain")] BTTC,
    [Description("BNB Chain")] Binance,
    [Description("Moonbase Alpha")] Moonbase,
    None,
    Unknown,
    Abstract
}
