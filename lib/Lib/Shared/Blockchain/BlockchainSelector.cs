/*
 * Renders the wallet component type mapped to Deployment.SelectedChain and passes it Kind and the
 * Deployment. A reference capture subscribes this component to the rendered wallet's StateChanged.
 * Each change of an initialized wallet is forwarded to the page's callback. UpdateConfiguration
 * changes the chain and re-renders, which swaps in the other wallet component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Welrodex.Lib.Services;
using Welrodex.Model;
using Welrodex.Model.Helpers;

namespace Welrodex.Lib.Shared.Blockchain;

/// <summary>
/// Hosts the wallet of Deployment.SelectedChain and reports it through
/// StateChanged once it is initialized or changes.
/// </summary>
public class BlockchainSelector : ComponentBase
{
    /// <summary>
    /// Chain to wallet component; a SelectedChain without an entry renders only the empty outer
    /// div.
    /// </summary>
    private static readonly Dictionary<Welrodex.Model.Blockchain, Type> Wallets = new()
    {
        [Welrodex.Model.Blockchain.NEAR] = typeof(Near),
        [Welrodex.Model.Blockchain.Polygon] = typeof(Polygon),
        [Welrodex.Model.Blockchain.Aurora] = typeof(Aurora),
        [Welrodex.Model.Blockchain.Taraxa] = typeof(Taraxa),
        [Welrodex.Model.Blockchain.Redbelly] = typeof(Redbelly),
        [Welrodex.Model.Blockchain.Ethereum] = typeof(Ethereum),
        [Welrodex.Model.Blockchain.Scroll] = typeof(Scroll),
        [Welrodex.Model.Blockchain.Avalanche] = typeof(Avalanche),
        [Welrodex.Model.Blockchain.Evmos] = typeof(Evmos),
        [Welrodex.Model.Blockchain.Base] = typeof(Base),
        [Welrodex.Model.Blockchain.BTTC] = typeof(Bttc),
        [Welrodex.Model.Blockchain.Binance] = typeof(Binance),
    };

    /// <summary>
    /// The wallet last captured, whose StateChanged is routed to WalletStateChanged.
    /// </summary>
    private ChainWallet _wallet;

    [Parameter] public BlockchainKind Kind { get; set; }
    [Parameter] public bool WalletVisible { get; set; }
    /// <summary>Set by the pages; every one hides the chooser (the page or dapp picks the chain).</summary>
    [Parameter] public bool SelectorVisible { get; set; }
    [Parameter] public AccountMetadata Deployment { get; set; }
    [Parameter] public EventCallback<IWallet> StateChanged { get; set; }

    /// <summary>Switches to the wallet of another chain.</summary>
    public void UpdateConfiguration(Welrodex.Model.Blockchain chain)
    {
        // Writes into the shared Deployment object, which the wallet components also read through
        // their Wallet parameter.
        if (Deployment != null) Deployment.SelectedChain = chain;
        StateHasChanged();
    }

    private void Capture(object component)
    {
        // The same instance may be captured again; returning early keeps one subscription.
        if (ReferenceEquals(component, _wallet)) return;
        // Moves the subscription from the old wallet to the new one, so the old one stops
        // reporting.
        if (_wallet != null) _wallet.StateChanged -= WalletStateChanged;
        _wallet = (ChainWallet)component;
        _wallet.StateChanged += WalletStateChanged;
    }

    private void WalletStateChanged()
    {
        // Only initialized wallets are reported, so a failed connect is not forwarded.
        if (_wallet?.IsInitialized == true)
            _ = InvokeAsync(() => StateChanged.InvokeAsync(_wallet));
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Deployment == null) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "row blockchainSelector");
        if (Wallets.TryGetValue(Deployment.SelectedChain, out var type))
        {
            builder.OpenElement(9, "div");
            // A hidden wallet is still rendered, so it stays connected and keeps reporting.
            if (!WalletVisible) builder.AddAttribute(10, "style", "display:none");
            builder.OpenComponent(11, type);
            builder.AddAttribute(12, nameof(ChainWallet.Kind), Kind);
            builder.AddAttribute(13, nameof(ChainWallet.Wallet), Deployment);
            // Keyed by type, so each chain gets its own instance.
            builder.SetKey(type);
            builder.AddComponentReferenceCapture(14, Capture);
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
