/*
 * Hosts one page of a dapp made of a workflow group. On initialization it requires Name,
 * authenticates, loads the group by Name when none was passed in, applies the group's colors to
 * the layout theme, and sets up the page. Setup picks the selected page, resolves its workflow
 * metadata (re-fetched per "island" when that parameter is set), configures the blockchain
 * selector and flow, and then TryLoad builds a PageContext for DappService.RunMethodContinuation.
 * Navigation to a /dapp path reruns setup, and so does a wallet connection that arrives after
 * setup. The _pageInitialized flag limits each setup to one load, and _listenToWalletConnections
 * keeps wallet callbacks during setup from reloading.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Extensions.Primitives;
using Microsoft.JSInterop;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Welrodex.App.Model;
using Welrodex.Client.Lib.Data;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Pages;
using Welrodex.Client.Lib.Services;
using Welrodex.Client.Lib.Services.Flow;
using Welrodex.Lib.Helpers;
using Welrodex.Lib.Services;
using Welrodex.Lib.Shared.Blockchain;
using Welrodex.Model;
using Welrodex.Model.Helpers;

namespace Welrodex.Client.Lib.Shared
{
    public class DappHost : ComponentBase, IDisposable
    {
        [Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; } = null!;

        [Parameter]
        public bool IsVisible { get; set; } = true;

        [Inject] private DappService DappService { get; set; } = null!;
        [Inject] private NavigationManager NavigationManager { get; set; } = null!;
        [Inject] private IJSRuntime JsRuntime { get; set; } = null!;
        [Inject] private IServiceProvider ServiceProvider { get; set; } = null!;
        [Inject] private ServiceClient Client { get; set; } = null!;

        /// <summary>
        /// Passed to BlockchainSelector as its Deployment; InitializePage reads the selector's
        /// deployment's SelectedChain to decide whether a flow is created.
        /// </summary>
        private WorkflowDeployment deployment = new(){SelectedChain = Blockchain.Abstract};
  
        private BlockchainSelector? _blockchainSelector;

        public event Action<Page>? SelectedPageChanged;

        private Page? _selectedPage = null!;

        [Parameter]
        public Page? SelectedPage
        {
            get => _selectedPage;
            set
            {
                // Null and same-value assignments are ignored, so SelectedPageChanged fires only
                // when a different non-null page is set.
                if (_selectedPage == value || value == null) return;
                _selectedPage = value;
                SelectedPageChanged?.Invoke(_selectedPage);
            }
        }

        private WorkflowGroupMetadata _group = null!;
        private bool _pageInitialized;
        private AuthenticationResult _authState = null!;
        private IWallet? _wallet;
        private PageContext? PageContext { get; set; }
        private IFlow? _flow;
        /// <summary>
        /// Stays false while InitializePage runs, so a wallet callback during setup only records
        /// the wallet; the TryLoad at the end of setup then uses it.
        /// </summary>
        private bool _listenToWalletConnections;

        [Parameter]
        public string? Name { get; set; }

        [Parameter]
        public string? Page { get; set; }

        [Parameter]
        public WorkflowGroupMetadata Group
        {
            get => _group;
            set
            {
                // The InvokeAsync task is not awaited, so this setter returns before the parent
                // handles GroupChanged.
                if (_group == value || value == null) return;
                _group = value;
                GroupChanged.InvokeAsync(value);
            }
        }

        [Parameter]
        public EventCallback<WorkflowGroupMetadata> GroupChanged { get; set; }

        [Parameter]
        public IWalletVisible? WalletVisibility { get; set; }

        [CascadingParameter] public ThemedMainLayout? Layout { get; set; }

        private Welrodex.Model.BlockchainKind Kind { get; set; }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Only the page section depends on visibility; the BlockchainSelector below is
            // rendered either way, so wallet callbacks keep arriving while hidden.
            if (IsVisible)
            {
                builder.OpenElement(0, "section");
                builder.OpenElement(1, "div");
                builder.AddAttribute(2, "class", "row");
                builder.OpenComponent<LayoutItemComponent>(3);
                builder.AddAttribute(4, "IsEditing", false);
                builder.AddAttribute(5, "Item", SelectedPage);
                builder.AddAttribute(6, "PageContext", PageContext);
                // Keying on the page makes Blazor recreate LayoutItemComponent on a page change
                // instead of reusing its state.
                builder.SetKey(SelectedPage);
                builder.CloseComponent();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenComponent<BlockchainSelector>(7);
            builder.AddAttribute(8, "Kind", Kind);
            builder.AddAttribute(9, "WalletVisible", WalletVisibility?.WalletVisible ?? false);
            builder.AddAttribute(10, "SelectorVisible", false);
            builder.AddAttribute(11, "Deployment", deployment);
            builder.AddAttribute(12, "StateChanged", EventCallback.Factory.Create<IWallet>(this, Connected));
            // Null until the first render, and OnInitializedAsync runs before it, so the first
            // InitializePage skips UpdateConfiguration and leaves _flow null.
            builder.AddComponentReferenceCapture(13, value => _blockchainSelector = (BlockchainSelector)value);
            builder.CloseComponent();
        }

        /// <summary>
        /// Always keeps the latest wallet; only after setup does it reset _pageInitialized so
        /// TryLoad rebuilds the context with the new wallet.
        /// </summary>
        private async Task Connected(IWallet wallet)
        {
            _wallet = wallet;
            if (!_listenToWalletConnections) return;
            _pageInitialized = false;
            await TryLoad();
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();

            NavigationManager.LocationChanged += LocationChanged;

            if (string.IsNullOrWhiteSpace(Name)) throw new ArgumentException("workflow group");

            _authState = await AuthenticationStateProvider.Authenticate();

            // A Group passed as a parameter skips the lookup by Name.
            if (Group == null)
            {
                Group = await Client.GetGroupByUrl(Name!, _authState);

                if (Group == null)
                    throw new Exception("Cannot retrieve dapp!");
            }

            // Layout is dereferenced without a check, so this component needs a cascading
            // ThemedMainLayout.
            Layout!.SetTheme(new PageTheme()
            {
                Group = Group,
                Background = Group.BackgroundColor,
                Text = Group.TextColor,
                Primary = Group.PrimaryColor,
                Secondary = Group.SecondaryColor,
            });

            await InitializePage();
        }

        private async void LocationChanged(object? sender, LocationChangedEventArgs e)
        {
            var uri = new Uri(e.Location);
            // Case-insensitive prefix test: "/Dapp/shop?id=1" triggers a reload, "/home" is
            // ignored.
            if (!uri.PathAndQuery.StartsWith("/dapp",StringComparison.InvariantCultureIgnoreCase)) return;
            _pageInitialized = false;
            await InitializePage();
            // PageContext is null when TryLoad returned early because the wallet was not
            // initialized.
            PageContext?.StateHasChanged();
        }

        protected async Task InitializePage()
        {
            _listenToWalletConnections = false;

            if (Group != null)
            {
                // Unsubscribing before dropping the old context stops it from still re-rendering
                // this component.
                if (PageContext != null) PageContext.StateChanged -= StateHasChanged;
                PageContext = null;

                // Matches the Page parameter against each title's URL form; with no match the
                // first page is used, and First throws if the group has no pages.
                SelectedPage = Group!.Pages!.FirstOrDefault(p => p.Title.GetUrl() == Page) ??
                               Group.Pages!.First();

                var metadata = await GetCurrentMetadata();
                Kind = metadata?.SelectedBlockchainKind ?? Welrodex.Model.BlockchainKind.Evm;

                _blockchainSelector?.UpdateConfiguration(metadata?.SelectedChain ?? Blockchain.Abstract);
                // A flow exists only when the selector holds a concrete chain; with a null _flow,
                // Workflow-type properties are skipped in InitializeParameters.
                _flow = (_blockchainSelector?.Deployment?.SelectedChain ?? Blockchain.Abstract) != Blockchain.Abstract ? ServiceProvider.GetFlow(_blockchainSelector?.Deployment) : null;
                await TryLoad();
                _listenToWalletConnections = true;
            }
        }

        private async Task<WorkflowMetadata?> GetCurrentMetadata()
        {
            if (Group == null) return null;

            // Only the first widget workflow's Url decides which group metadata is used.
            var pageWorkflows = SelectedPage?.GetWidgets().Where(x => x.Workflow != null).Select(x => x.Workflow!)
                .ToList();
            var workflows = Group.Workflows.ToList();
            var metadata = workflows
                .FirstOrDefault(wf => wf.Item2.Url == pageWorkflows?.FirstOrDefault()?.Url).Item1;

            // The "island" value is taken from the page's resolved parameters, so it is only seen
            // when a page property named "island" produced a value.
            var parameters = await InitializeParameters();
            if (metadata != null)
            {
                if (parameters.TryGetValue("island", out var island))
                {
                    var metadatas = new List<WorkflowMetadata>();
                    foreach (var wf in workflows)
                    {
                        // Each workflow is re-fetched for that island; those returning null keep
                        // their original metadata in the FillGroup call below.
                        var islandMetadata = await Client.GetWorkflowByUrl(wf.Item1.Url, _authState, island.ToString()!);
                        if (islandMetadata != null)
                            metadatas.Add(islandMetadata);
                    }

                    await Client.FillGroup(Group, workflows.Select(x =>
                                               metadatas.FirstOrDefault(m => m.Url == x.Item2.Url) ?? x.Item1).ToList(),
                        _authState);
                    // Looked up again because FillGroup replaced the group's workflows.
                    metadata = Group.Workflows.FirstOrDefault(wf => wf.Item2.Url == pageWorkflows?.FirstOrDefault()?.Url).Item1;
                    var grouped = pageWorkflows!.Select((Workflow x) => Group.Workflows.FirstOrDefault(wf => wf.Item1.Url == x.Url).Item1)
                        .ToLookup(x => x!.GetIsland(metadata.SelectedBlockchainKind));
                    // Groups the page's workflows by island for the selected kind; for example
                    // islands "A" and "B" give two keys and setup fails with "(A, B)".
                    if (grouped.Count() > 1) throw new Exception("Found workflows in multiple chains (" + string.Join(", ",grouped.Select(c => c.Key)) + "). Configuration issue.");
                }
            }

            return metadata;
        }

        private async Task TryLoad()
        {
            // Set before any await so overlapping callers load once; it is also set when returning
            // early for an uninitialized wallet, so only a reset in Connected or InitializePage
            // retries.
            if (_pageInitialized) return;
            _pageInitialized = true;

            // A null wallet does not stop loading; the page just gets no wallet-backed properties.
            if (_wallet != null && !_wallet.IsInitialized) return;

            PageContext = new PageContext()
            {
                Page = SelectedPage,
                Wallet = _wallet,
                Flow = _flow,
                Group = Group,
                Parameters = await InitializeParameters(),
                ServiceClient = Client,
                AuthenticationState = _authState,
            };
            // Subscribed before the continuation runs so state changes raised during it re-render
            // this component.
            PageContext.StateChanged += StateHasChanged;

            await DappService.RunMethodContinuation(PageContext);
        }

        private async Task<IDictionary<string, object?>> InitializeParameters()
        {
            var result = new Dictionary<string, object?>();

            SelectedPage?.EnsureProperties(Group.Workflows.Select(x => x.Item2));

            // Properties resolve in list order and later ones read earlier results (method inputs
            // and Other), and the first value stored under a name wins.
            foreach (var pageProperty in SelectedPage!.PropertyInitialization.Where(x => x.IsValid))
            {
                switch (pageProperty.Type)
                {
                    case PagePropertyType.Workflow:
                        if (_flow != null && _wallet?.IsInitialized == true)
                        {
                            var workflow = Group.Workflows.FirstOrDefault(x => x.Item1.Url == pageProperty.WorkflowUrl);
                            var methodParams = pageProperty.Parameters.Select(x =>
                            {
                                // A missing input maps to null; Cast keeps the null, and the check
                                // below then skips the call, e.g. when input "amount" is not yet
                                // resolved.
                                if (!result.TryGetValue(x.PagePropertyName, out var value)) return null;
                                return new StringProperty() { Value = value!.ToString()!, Name = x.Name };
                            }).Cast<Property>().ToList();
                            if (!methodParams.Any(p => p == null))
                            {
                                // The spinner is closed by the delayed CloseAllModals below, not
                                // after each call.
                                await JsRuntime.InvokeVoidAsync("MyLib.ShowSpinner", "Loading...");
                                var value = await _flow!.RunMethod(_wallet, workflow.Item1, pageProperty.Method!, methodParams!, false);
                                AddIfNotNullAndNotExists(result, pageProperty.Name, value);
                            }
                        }

                        break;
                    case PagePropertyType.Querystring:
                    case PagePropertyType.Session:
                        // Both types go through GetValue, which checks the querystring before the
                        // session whichever type was declared.
                        AddIfNotNullAndNotExists(result, pageProperty.Name, await GetValue(pageProperty.Name));
                        break;
                    case PagePropertyType.WalletAddress:
                        if (_wallet?.IsInitialized == true)
                            AddIfNotNullAndNotExists(result, pageProperty.Name, _wallet.LoggedInUsername);
                        break;
                    case PagePropertyType.Constant:
                        AddIfNotNullAndNotExists(result, pageProperty.Name, GetWelrodexValue(pageProperty.Name));
                        break;
                    case PagePropertyType.Other:
                        // Copies an earlier property's value under a new name; if the source comes
                        // later in the list, nothing is added.
                        AddIfNotNullAndNotExists(result, pageProperty.Name, result.TryGetValue(pageProperty.OtherPropertyName, out var originalValue) ? originalValue : null);
                        break;
                }
            }
            // Not awaited: the method returns at once and all modals, the spinner included, close
            // about one second later.
            Task.Run(async () =>
            {
                await Task.Delay(1000);
                await JsRuntime.InvokeVoidAsync("MyLib.CloseAllModals");
            });
            return result;
        }

        private void AddIfNotNullAndNotExists<TObj>(Dictionary<string, object?> dictionary, string key, TObj value)
        {
            // For reference types default is null, so null values are skipped; an existing key
            // keeps its first value.
            if (Equals(default(TObj), value) || dictionary.ContainsKey(key))
                return;
            dictionary[key] = value;
        }

        /// <summary>
        /// Returns null when the key is absent or not an integer: "42" gives 42, "abc" gives null.
        /// </summary>
        public async Task<int?> GetId(string key)
        {
            var value = await GetValue(key);
            if (value != null)
            {
                if (!int.TryParse(value.ToString(), out var id)) return default;
                return id;
            }

            return default;
        }

        public object? GetWelrodexValue(string key)
        {
            if (key == KnownPagePropertyKeys.WelrodexUserId)
                return _authState.UserId;

            var allValues = new Dictionary<string, string>();
            foreach (var wf in Group?.Workflows ?? new List<(WorkflowMetadata, Workflow)>())
                allValues[string.Format(KnownPagePropertyKeys.WelrodexContractId, wf.Item1.Url)] = wf.Item1.GetAddress(wf.Item1.SelectedBlockchainKind)!;
            return allValues.GetValueOrDefault(key);
        }

        public async Task<object?> GetValue(string key)
        {
            var query = QueryHelpers.ParseQuery(NavigationManager.ToAbsoluteUri(NavigationManager.Uri).Query);
            // Querystring values win over session values; a key repeated in the query comes back
            // comma-joined by StringValues.ToString.
            if (query.ContainsKey(key)) return query[key].ToString();
            // The session is fetched from the client on every call, so a lookup that misses the
            // querystring costs a request each time.
            var session = await Client.GetSession(Group);
            if (session.ContainsKey(key)) 
                return session.Get(key);
            return null;
        }

        public void Dispose()
        {
            // Removes the handler added in OnInitializedAsync so navigation no longer reaches a
            // disposed component.
            NavigationManager.LocationChanged -= LocationChanged;
        }
    }
}
