using Welrodex.Model;

namespace Welrodex.Lib.Services;

/// <summary>A browser wallet connected for one chain and kind; the flows run their calls through it.</summary>
public interface IWallet
{
    bool IsInitialized { get; }
    bool IsConnected { get; }
    /// <summary>The connected account (address or NEAR account id).</summary>
    string LoggedInUsername { get; }
    BlockchainKind Kind { get; }
    /// <summary>The metadata the wallet is set up for (its SelectedChain picks the wallet).</summary>
    AccountMetadata Wallet { get; }
    WalletAccess Access { get; }
    event Action StateChanged;
    /// <summary>Connects the wallet; afterwards IsInitialized and IsConnected tell the outcome.</summary>
    Task TryInitialize();
    /// <summary>Makes sure the wallet may sign calls to the contract; false aborts the call.</summary>
    Task<bool> EnsureSignIn(string contractAddress);
    /// <summary>Whether a deployment can start; otherwise issue says why (HTML).</summary>
    bool CanDeploy(out string issue);
}
