using Welrodex.Model;

namespace Welrodex.Lib.Shared.Blockchain.EthereumRpcBasedWallet;

/// <summary>
/// The kinds of wallet behind an EVM wallet component. Every component connects through the browser's
/// injected provider (MetaMask or alike, EIP-1193), so a wallet of any network kind is a MetaMask wallet.
/// </summary>
public sealed class WalletKind
{
    public static readonly WalletKind MetaMask = new();

    private WalletKind()
    {
    }

    public static bool operator ==(BlockchainKind kind, WalletKind wallet) => ReferenceEquals(wallet, MetaMask);
    public static bool operator !=(BlockchainKind kind, WalletKind wallet) => !(kind == wallet);

    public override bool Equals(object obj) => ReferenceEquals(this, obj);
    public override int GetHashCode() => 0;
}
