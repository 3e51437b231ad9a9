/*
 * Gives Redbelly a distinct flow type that adds nothing to the base class. Each injected service
 * is handed unchanged to EthereumRpcBasedFlow, and all behaviour comes from there.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Welrodex.Lib.Services;
using Welrodex.Model.Services;
using Welrodex.Client.Lib.Helpers;

namespace Welrodex.Client.Lib.Services.Flow;

public class RedbellyFlow : EthereumRpcBasedFlow
{
    public RedbellyFlow(IJSRuntime jsRuntime, NavigationManager navigationManager, NetworkService networkService,
        ServiceClient client, ILogger log, WalletUpdateHandler walletUpdateHandler) : base(jsRuntime, navigationManager, networkService, client, log, walletUpdateHandler)
    {
    }
}
