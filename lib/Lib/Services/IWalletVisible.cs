namespace Welrodex.Lib.Services;

/// <summary>A page that tells the wallet components whether to show the wallet.</summary>
public interface IWalletVisible
{
    bool WalletVisible { get; }
    event Action<bool> WalletVisibleChanged;
}
