/*
 * Connects one chain's browser wallet through a JS call and tracks whether it is ready.
 * OnParametersSet drops the connection whenever the chain or kind stops matching.
 * OnAfterRenderAsync then connects once per island, which is chain plus kind. The JS side reports
 * later account or chain switches through WalletChanged. Every outcome goes through Changed, which
 * notifies the StateChanged subscriber and re-renders either the connected account or a connect
 * button with the last error.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Welrodex.Lib.Services;
using Welrodex.Model;
using Welrodex.Model.Helpers;
using Welrodex.Model.Services;

namespace Welrodex.Lib.Shared.Blockchain;

/// <summary>
/// The wallet of one chain. Pages render every chain's wallet at once; each renders and connects only while
/// Wallet.SelectedChain is its own chain. It connects through MyLib.ConnectWallet (src/wwwroot/js/mylib-chain.js)
/// and raises StateChanged whenever readiness or the account changes.
/// </summary>
public abstract class ChainWallet : ComponentBase, IWallet, IDisposable
{
    /// <summary>
    /// Created on the first connect and reused, so JS holds one handle for WalletChanged; released
    /// in Dispose.
    /// </summary>
    private DotNetObjectReference<ChainWallet> _ref;
    /// <summary>
    /// Island last connected for, e.g. "PolygonTestnet"; comparing it with Island is what starts a
    /// new connect.
    /// </summary>
    private string _initializedFor;
    /// <summary>
    /// Last message from JS or the checks; shown under the connect button and preferred by
    /// CanDeploy.
    /// </summary>
    private string _error;

    [Inject] private IJSRuntime JsRuntime { get; set; }
    [Inject] private NetworkService NetworkService { get; set; }

    [Parameter] public BlockchainKind Kind { get; set; }
    [Parameter] public AccountMetadata Wallet { get; set; }
    [Parameter] public IWalletVisible WalletVisible { get; set; }

    /// <summary>The chain this wallet serves.</summary>
    protected abstract Welrodex.Model.Blockchain Chain { get; }

    public bool IsInitialized { get; private set; }
    public bool IsConnected { get; private set; }
    public string LoggedInUsername { get; private set; }
    /// <summary>
    /// Connected gives read-write, initialized without a connection gives read only, and anything
    /// else gives none.
    /// </summary>
    public WalletAccess Access => IsConnected ? WalletAccess.ReadWriteAccess : IsInitialized ? WalletAccess.ReadAccess : WalletAccess.None;

    public event Action StateChanged;

    private bool IsActive => Wallet != null && Wallet.SelectedChain == Chain;
    private string Island => Wallet?.GetIsland(Kind);
    /// <summary>
    /// Null when the service knows no network for the island; TryInitialize and CanDeploy treat
    /// that as unsupported.
    /// </summary>
    private Network Network => Wallet == null ? null : NetworkService.GetNetwork(Island);
    private string Unsupported => $"{Chain.GetEnumDescription()} {Kind.GetEnumDescription()} is not supported.";

    protected override void OnParametersSet()
    {
        if (WalletVisible != null)
        {
            // Removing before adding keeps a single handler however often parameters are set.
            WalletVisible.WalletVisibleChanged -= OnWalletVisibleChanged;
            WalletVisible.WalletVisibleChanged += OnWalletVisibleChanged;
        }
        // Example: switching Polygon Testnet to Mainnet keeps "PolygonTestnet" here, which no
        // longer matches "PolygonMainnet", so the next render connects again.
        if (!IsActive || _initializedFor != Island)
        {
            // Another chain or kind was chosen: what was connected no longer applies (and connects again when chosen back).
            IsInitialized = IsConnected = false;
            // Clearing it when inactive makes choosing the same chain and kind back differ from
            // Island, so it reconnects.
            if (!IsActive) _initializedFor = null;
        }
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs after every render but connects only when the island changed, so a failed connect
        // is not retried until the button is clicked.
        if (IsActive && _initializedFor != Island)
            await TryInitialize();
    }

    public async Task TryInitialize()
    {
        // Recorded before the await, so renders during the connect do not start a second one.
        _initializedFor = Island;
        var network = Network;
        if (network == null)
        {
            IsInitialized = IsConnected = false;
            _error = Unsupported;
        }
        else
        {
            try
            {
                _ref ??= DotNetObjectReference.Create(this);
                var res = await JsRuntime.InvokeAsync<ConnectWalletResponse>("MyLib.ConnectWallet", network, _ref);
                _error = res?.error;
                LoggedInUsername = res?.account;
                IsInitialized = true;
                // Needs both no error and a non-blank account; a reply with an account and an
                // error is initialized but not connected.
                IsConnected = string.IsNullOrWhiteSpace(_error) && !string.IsNullOrWhiteSpace(LoggedInUsername);
            }
            catch (JSException e)
            {
                _error = e.Message;
                IsInitialized = IsConnected = false;
            }
        }
        Changed();
    }

    /// <summary>From JS: the browser wallet switched account or chain.</summary>
    [JSInvokable]
    public Task WalletChanged(string account, string chainId)
    {
        // Reports for an inactive or not yet connected wallet are ignored.
        if (!IsActive || !IsInitialized) return Task.CompletedTask;
        // A blank chainId counts as the same network; otherwise the reported chain's island must
        // match, so an unknown chain id counts as another network.
        var onNetwork = string.IsNullOrWhiteSpace(chainId) || NetworkService.GetNetworkById(chainId)?.Island == Network?.Island;
        // The account is kept even off the network, but it counts as connected only on it.
        LoggedInUsername = account;
        IsConnected = onNetwork && !string.IsNullOrWhiteSpace(account);
        _error = onNetwork ? null : "The wallet switched to another network. Connect again to switch back.";
        Changed();
        return Task.CompletedTask;
    }

    public async Task<bool> EnsureSignIn(string contractAddress)
    {
        // Reconnects only when not connected; the answer is the state after that attempt.
        if (!IsConnected) await TryInitialize();
        return IsConnected;
    }

    public bool CanDeploy(out string issue)
    {
        // Checks run in order and the first failing one sets issue; the last error is preferred
        // over the generic text.
        issue = !IsActive ? "Wallet not set up."
            : Network == null ? Unsupported
            : !IsInitialized ? _error ?? "Wallet not set up."
            : !IsConnected ? _error ?? "Wallet not connected."
            : null;
        return issue == null;
    }

    private void Changed()
    {
        // Subscribers hear first; the re-render goes through InvokeAsync so it also works from the
        // JS callback.
        StateChanged?.Invoke();
        _ = InvokeAsync(StateHasChanged);
    }

    private void OnWalletVisibleChanged(bool visible) => _ = InvokeAsync(StateHasChanged);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A null WalletVisible counts as visible.
        if (!IsActive || WalletVisible?.WalletVisible == false) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "col col-12 formtextelement wallet");
        if (IsConnected)
        {
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, "class", "underling");
            builder.AddContent(4, $"Wallet {WalletHelpers.FormatAddress(LoggedInUsername)} on {Network?.Details?.ChainName}");
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(5, "div");
            builder.AddAttribute(6, "class", "btnSecondary btnSmall likeAButton");
            // The button calls TryInitialize directly, since renders alone do not retry the same
            // island.
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, TryInitialize));
            builder.AddContent(8, "Connect wallet");
            builder.CloseElement();
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "underling");
            builder.AddContent(11, _error);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    public void Dispose()
    {
        if (WalletVisible != null) WalletVisible.WalletVisibleChanged -= OnWalletVisibleChanged;
        // Disposing the reference ends JS calls into WalletChanged on this instance.
        _ref?.Dispose();
    }

    /// <summary>The reply of MyLib.ConnectWallet.</summary>
    private class ConnectWalletResponse
    {
        public string error { get; set; }
        public string account { get; set; }
        public string chainId { get; set; }
    }
}
