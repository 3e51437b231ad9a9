/*
 * Gives Taraxa a separate flow type without any logic of its own. The constructor passes all
 * injected services straight to EthereumRpcBasedFlow, and every behaviour is inherited from it.
 */
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Welrodex.Lib.Services;
using Welrodex.Model.Services;
using Welrodex.Client.Lib.Helpers;
using Microsoft.AspNetCore.Components;

namespace Welrodex.Client.Lib.Services.Flow;

public class TaraxaFlow : EthereumRpcBasedFlow
{
    public TaraxaFlow(IJSRuntime jsRuntime, NavigationManager navigationManager, NetworkService networkService,
        ServiceClient client, ILogger log, WalletUpdateHandler walletUpdateHandler) : base(jsRuntime, navigationManager, networkService, client, log, walletUpdateHandler)
    {
    }
}
