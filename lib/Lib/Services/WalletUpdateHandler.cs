using Welrodex.Model;
using Welrodex.Model.Services;

namespace Welrodex.Lib.Services;

/// <summary>Shared wallet state: the chain and account-abstraction wallet the browser reports, and a signal that balances changed.</summary>
public class WalletUpdateHandler
{
    private readonly NetworkService _networkService;

    public WalletUpdateHandler(NetworkService networkService)
    {
        _networkService = networkService;
    }

    /// <summary>The network of the last reported chain; null before any report.</summary>
    public Network Network { get; private set; }
    public string AaWallet { get; private set; }

    /// <summary>Raised on every update, for wallet views to refresh.</summary>
    public event Action Updated;

    /// <summary>After a transaction, deployment or failure: the wallet may have changed.</summary>
    public void Update() => Updated?.Invoke();

    /// <summary>The browser reports the chain in use and the account-abstraction wallet.</summary>
    public void Update(string chainId, string aaWallet)
    {
        AaWallet = aaWallet;
        Network = _networkService.GetNetworkById(chainId);
        Update();
    }
}
