/*
 * Provides a flow with no behaviour of its own: every dependency it receives is passed unchanged
 * to EthereumRpcBasedFlow, so all of its work comes from that base class.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Lib.Services;
using Welrodex.Model.Services;

namespace Welrodex.Client.Lib.Services.Flow;

public class EvmosFlow : EthereumRpcBasedFlow
{
    public EvmosFlow(
        IJSRuntime jsRuntime,
        NavigationManager navigationManager,
        NetworkService networkService,
        ServiceClient client,
        ILogger log,
        WalletUpdateHandler walletUpdateHandler
    )
        : base(jsRuntime, navigationManager, networkService, client, log, walletUpdateHandler)
    {
    }
}
