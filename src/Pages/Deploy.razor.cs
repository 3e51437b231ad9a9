/*
 * Loads a workflow by its URL name, works out testnet or mainnet from the route, and lets the user
 * pick a chain, currency and standards before compiling and deploying it. Initialization runs in a
 * fixed order: authenticate, fetch the metadata, load the deployment history for the page's kind,
 * deserialize the spec into a Workflow, then build the token lookups for each chain. Every user
 * change edits the Workflow or the metadata and then calls Save, which copies the Workflow back
 * into the metadata before sending it to the client. UpdateCanDeploy recomputes the deploy gate
 * from the selected chain's wallet component and two validators. It is hooked to each wallet
 * component's StateChanged event after the first render.
 */
using System.Diagnostics.CodeAnalysis;
using Welrodex.App.Model;
using Welrodex.App.Model.Services;
using Welrodex.App.Model.Validators;
using Welrodex.Client.Lib.Data;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Services;
using Welrodex.Client.Lib.Services.Flow;
using Welrodex.Client.Lib.Shared;
using Welrodex.Lib.Helpers;
using Welrodex.Lib.Services;
using Welrodex.Lib.Shared.Blockchain;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Welrodex.Model;
using Welrodex.Model.Services;
using Welrodex.Model.Helpers;
// ReSharper disable InconsistentNaming
#pragma warning disable CA1416

namespace Welrodex.Client.Lib.Pages;

[Microsoft.AspNetCore.Authorization.Authorize]
[Layout(typeof(MainLayout))]
[Route("/deploy/{Name?}")]
[Route("/publish/{Name?}")]
public partial class Deploy : ComponentBase, IWalletVisible
{
	/// <summary>
	/// Null until UpdateCanDeploy first runs. It is true only when the selected chain's wallet
	/// component reports it can deploy.
	/// </summary>
	private bool? canDeploy;
	/// <summary>
	/// Rendered as raw markup in the disabled-deploy tooltip, which is why validator issues are
	/// joined with &lt;br/&gt;.
	/// </summary>
	private string deployIssue = "Wallet not set up.";
	private bool featuresValid = true;
	private bool interfacesValid = true;
	/// <summary>
	/// Taken from the profile during initialization. The markup uses it to gate code viewing and,
	/// except on Redbelly, the deploy buttons.
	/// </summary>
	private bool _isSubscribed;
	/// <summary>
	/// While this is set, changes to the chain or standards reprint the code, and navigating away
	/// hides the viewer first.
	/// </summary>
	private bool _viewCode;
	private WorkflowMetadata _workflowMetadata;
	private Workflow _workflow;
	[Inject] public Web3AuthenticationStateProvider _authStateProvider { get; set; }
	[Inject] public MetadataService _metadataService { get; set; } = null!;

	/// <summary>
	/// Workflow url
	/// </summary>
	[Parameter]
	public string? Name { get; set; }

	public bool WalletVisible { get; } = true;

	public event Action<bool>? WalletVisibleChanged;

	/// <summary>
	/// Set once during initialization: a /publish/ URL means Mainnet and anything else means
	/// Testnet.
	/// </summary>
	public BlockchainKind Kind { get; set; }
	public Near NearComponent { get; set; }
	public Polygon PolygonComponent { get; set; }
	public Evmos EvmosComponent { get; set; }
	public Base BaseComponent { get; set; }
	public Bttc BttcComponent { get; set; }
	public Binance BinanceComponent { get; set; }
	public Aurora AuroraComponent { get; set; }
	public Taraxa TaraxaComponent { get; set; }
	public Redbelly RedbellyComponent { get; set; }
	public Avalanche AvalancheComponent { get; set; }
	public Scroll ScrollComponent { get; set; }
	public Ethereum EthereumComponent { get; set; }
	[Inject] RightPaneState RightPanel { get; set; }
	private ProfileMetadata Profile;
	[Inject] SubscribeHandler SubscribeHandler { get; set; } = null!;
	[Inject] IServiceProvider ServiceProvider { get; set; }
	[Inject] NetworkService NetworkService { get; set; }
	[Inject] IJSRuntime JsRuntime { get; set; } = null!;
	[Inject] ILogger<Deploy> Log { get; set; } = null!;
	[Inject] NavigationManager NavigationManager { get; set; } = null!;
	[Inject] ServiceClient Client { get; set; } = null!;
	/// <summary>
	/// The two validity flags can only turn false when a wallet exists, so a missing or unready
	/// wallet hides deploy through canDeploy alone.
	/// </summary>
	private bool showDeploy => canDeploy == true && featuresValid && interfacesValid;
	private bool HasBeenDeployed => _history?.Any() == true;
	/// <summary>
	/// Chains without a component, such as Unknown, give null, which UpdateCanDeploy reports as "No
	/// selected blockchain".
	/// </summary>
	private Welrodex.Lib.Services.IWallet? GetBlockchainComponent() => Deployment?.SelectedChain switch {
		Blockchain.NEAR => NearComponent,
		Blockchain.Polygon => PolygonComponent,
		Blockchain.Aurora => AuroraComponent,
		Blockchain.Taraxa => TaraxaComponent,
		Blockchain.Redbelly => RedbellyComponent,
		Blockchain.Avalanche => AvalancheComponent,
		Blockchain.Scroll => ScrollComponent,
		Blockchain.Evmos => EvmosComponent,
		Blockchain.Base => BaseComponent,
		Blockchain.BTTC => BttcComponent,
		Blockchain.Ethereum => EthereumComponent,
		Blockchain.Binance => BinanceComponent,
		_ => null
	};

	/// <summary>
	/// The metadata viewed as AccountMetadata. The markup tests its runtime type to tell an
	/// editable workflow from a deployment record.
	/// </summary>
	private AccountMetadata? Deployment => _workflowMetadata;

	private AuthenticationResult AuthResult;
	/// <summary>
	/// An identifier missing from the selected chain's currencies leaves Currency null. The choice
	/// is saved at once.
	/// </summary>
	private async Task SetCurrency(string? identifier)
	{
		var currencies = GetCurrencies();
		_workflow.Currency = currencies.FirstOrDefault(x => x.GetIdentifier() == identifier);
		await Save();
	}

	/// <summary>
	/// Returns early when no code is shown, so every navigation path can call it without checking.
	/// </summary>
	private async Task DisposeCode()
	{
		if (!_viewCode)
		{
			return;
		}

		_viewCode = false;
		await JsRuntime.InvokeVoidAsync("MyLib.HideCode");
	}

	protected override async Task OnInitializedAsync()
	{
		await base.OnInitializedAsync();
		// This has to run first, because AuthResult feeds the history and token calls below and
		// Profile decides the subscription flag.
		await ReAuthenticate();
		if (_workflowMetadata != null)
		{
			// Detaches the handler from any metadata loaded before, so that object no longer
			// triggers saves.
			_workflowMetadata.OnUpdate -= OnWorkflowChange;
		}

		if (string.IsNullOrWhiteSpace(Name))
		{
			throw new ArgumentException("workflow");
		}

		_workflowMetadata = await Client.GetWorkflowByUrl(Name);
		if (_workflowMetadata == null)
		{
			throw new Exception("Cannot retrieve workflow!");
		}

		// Only the Deploy and Run steps belong on this page. Any other step sends the user back to
		// the workflow editor.
		if (_workflowMetadata.EditStep is not (WorkflowEditStep.Deploy or WorkflowEditStep.Publish))
		{
			await DisposeCode();
			NavigationManager.OpenWorkflow(_workflowMetadata);
		}

		Kind = NavigationManager.Uri.Contains("/publish/", StringComparison.InvariantCultureIgnoreCase)
			? BlockchainKind.Mainnet
			: BlockchainKind.Testnet;
		// Runs after Kind is set, because the history is filtered by it.
		await LoadHistory();
		
		_workflow = new WorkflowSerializer().Deserialize(_workflowMetadata.Spec, _workflowMetadata.Features);
		_workflowMetadata.OnUpdate += OnWorkflowChange;
		_isSubscribed = Profile?.SubscriptionStatus == SubscriptionStatus.Active;
		var tokenList = await Client.GetTokenList(AuthResult);
		// Indexing an ILookup with a key it lacks gives an empty sequence, so GetCurrencies works
		// even for chains without tokens.
		TestNetCurrencies = tokenList.Where(x=>x.SelectedBlockchainKind == BlockchainKind.Testnet).ToLookup(x => x.SelectedChain, TokenToCurrency);
		MainNetCurrencies = tokenList.Where(x => x.SelectedBlockchainKind == BlockchainKind.Mainnet).ToLookup(x => x.SelectedChain, TokenToCurrency);
		// When the saved currency's address is a token Id (a Guid) and that token now has an
		// address for its kind, the currency is re-resolved through SetCurrency. That lookup
		// searches only the currencies of the selected chain and kind.
		if (_workflow.Currency != null 
			&& Guid.TryParse(_workflow.Currency.Address, out var parsedAddress)
		    && tokenList.FirstOrDefault(x => x.Id == _workflow.Currency.Address) is { } token && !string.IsNullOrWhiteSpace(token.GetAddress(token.SelectedBlockchainKind)))
		{
			await SetCurrency(TokenToCurrency(token).GetIdentifier());
		}

		UpdateCanDeploy();
	}

	/// <summary>
	/// Uses the token's address for its own kind and falls back to its Id when that address is
	/// blank. Decimals are always 18.
	/// </summary>
	private static Currency TokenToCurrency(TokenMetadata token)
	{
		var address = token.GetAddress(token.SelectedBlockchainKind);
		return new Currency(token.Object, token.Symbol, !string.IsNullOrWhiteSpace(address) ? address : token.Id, 18);
	}

	/// <summary>
	/// Keeps only deployments of the page's kind, newest first. Entries without DeployedAt sort as
	/// MinValue and so come last, and the markup marks index 0 "(latest)".
	/// </summary>
	private async Task LoadHistory()
	{
		var all = (await Client.GetWorkflowDeploymentHistory(_workflowMetadata, AuthResult));
		_history = all
			.Where(x => x.SelectedBlockchainKind == Kind)
			.OrderByDescending(x => x.DeployedAt ?? DateTimeOffset.MinValue)
			.ToList();
	}

	private async Task ReAuthenticate()
	{
		AuthResult = await _authStateProvider.Authenticate();
		Profile = await _authStateProvider.GetProfile(AuthResult);
	}

	protected override Task OnAfterRenderAsync(bool firstRender)
	{
		// Subscribes only once, after the @ref fields exist. Each wallet state change then
		// re-evaluates the deploy gate.
		if (firstRender)
		{
			NearComponent.StateChanged += UpdateCanDeploy;
			PolygonComponent.StateChanged += UpdateCanDeploy;
			AuroraComponent.StateChanged += UpdateCanDeploy;
			TaraxaComponent.StateChanged += UpdateCanDeploy;
			RedbellyComponent.StateChanged += UpdateCanDeploy;
			AvalancheComponent.StateChanged += UpdateCanDeploy;
			ScrollComponent.StateChanged += UpdateCanDeploy;
			EthereumComponent.StateChanged += UpdateCanDeploy;
			EvmosComponent.StateChanged += UpdateCanDeploy;
			BaseComponent.StateChanged += UpdateCanDeploy;
			BttcComponent.StateChanged += UpdateCanDeploy;
			BinanceComponent.StateChanged += UpdateCanDeploy;
		}

		return base.OnAfterRenderAsync(firstRender);
	}

	private void UpdateCanDeploy()
	{
		if (!Loaded) return; // OnInitializedAsync calls it once all is loaded
		// These snapshots let the method ask for a re-render only when the visible outcome
		// changes.
		var previousShowDeploy = showDeploy;
		var previousDeployIssue = deployIssue;
		var wallet = GetBlockchainComponent();
		string? issue = null;
		// issue is filled only by CanDeploy. With a null wallet it stays null and the fixed
		// message is used instead.
		var hasWallet = wallet != null && wallet.CanDeploy(out issue);
		deployIssue = hasWallet ? null : (wallet == null ? "No selected blockchain" : issue);
		this.featuresValid = true;
		// Chain compatibility is checked only when the wallet is usable, and its issues replace
		// the wallet message.
		if (hasWallet)
		{
			var issues = new List<string>();
			if (!new ChainCompatibilityValidator(_workflowMetadata, _workflow, NetworkService).Validate(out issues))
			{
				this.featuresValid = false;
				deployIssue = string.Join("<br/>", issues);
			}
		}

		this.interfacesValid = true;
		// Interfaces are validated only after features pass, so deployIssue always holds the
		// issues of the first stage that failed.
		if (hasWallet && featuresValid)
		{
			var issues = new List<string>();
			if (!new InterfacesValidator(_workflow, this.Kind).Validate(out issues))
			{
				this.interfacesValid = false;
				deployIssue = string.Join("<br/>", issues);
			}
		}

		this.canDeploy = hasWallet;
		// For example, moving from a wallet issue to an interface issue keeps showDeploy false but
		// changes the tooltip text, so the page re-renders.
		if (showDeploy != previousShowDeploy || (!string.IsNullOrWhiteSpace(deployIssue) && previousDeployIssue != deployIssue))
		{
			StateHasChanged();
		}
	}

	/// <summary>
	/// Runs whenever the metadata raises OnUpdate, saving the change.
	/// </summary>
	private void OnWorkflowChange() => Save();

	private async Task PreviousPage()
	{
		// Steps back exactly one edit step, and saves that before leaving.
		_workflowMetadata.EditStep--;
		await Save();
		await DisposeCode();
		NavigationManager.OpenWorkflow(_workflowMetadata);
	}

	private async Task Save()
	{
		// The Workflow is passed by ref, so this call may replace the field's instance before the
		// metadata is sent.
		_workflowMetadata.SyncToWorkflow(ref _workflow);
		await Client.SaveWorkflow(_workflowMetadata);
	}

	private async Task DeployFlow()
	{
		// Closes the mainnet "Agree" modal, which also calls this method.
		await JsRuntime.InvokeVoidAsync("MyLib.CloseAllModals");
		Log.LogInformation("Checking if can start deploy");
		// The gate is checked again right before deploying, because the wallet state may have
		// changed since the last render.
		UpdateCanDeploy();
		if (canDeploy != true)
		{
			return;
		}

		// Refreshes Profile so the claim check below uses current claims.
		await ReAuthenticate();
		if (AuthResult.IsAuthenticated == false)
		{
			await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", "Please log-in to use compiler services.");
			return;
		}

		// Mainnet needs the CompilerService claim, except on Redbelly. This method does no claim
		// check for testnet.
		var isSponsored = Profile != null && Profile.Claims.HasFlag(ProfileClaims.CompilerService);
		if (Kind == BlockchainKind.Mainnet
		    && !isSponsored
		    && Deployment?.SelectedChain != Blockchain.Redbelly)
		{
			SubscribeHandler.OneTime("Current subscription does not allow to deploy to production/live.");
			return;
		}

		Log.LogInformation("Starting deploy");

		await Client.SaveWorkflow(_workflowMetadata);

		var result = await ServiceProvider.GetFlow(_workflowMetadata)
			.CompileAndDeploy(GetBlockchainComponent(), _workflowMetadata, _authStateProvider, _workflow.IsUpgradeable);
		// Only a non-empty contract address counts as success. Otherwise the metadata and history
		// stay as they were.
		if (!string.IsNullOrWhiteSpace(result?.ContractAddress))
		{
			Log.LogInformation("Deployed to " + result.ContractAddress);
			// The address is stored under the page's Kind, so testnet and mainnet addresses are
			// kept separately.
			_workflowMetadata.SetAddress(Kind, result.ContractAddress);
			_workflowMetadata.Abi = result.Abi;
			_workflowMetadata.IsDeployed = true;
			_workflowMetadata.DeployedAt = DateTimeOffset.Now;
			_workflowMetadata.SelectedBlockchainKind = Kind;
			await Save();
			await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage",
				"Workflow deployed! <a href=\"flow/" + _workflowMetadata.Url + "\" target=\"_blank\">Test the smart-contract in asset dashboard.</a>");
			await LoadHistory();
		}

		Log.LogInformation("Deploy procedure finished");
	}

	private async Task UpdateBlockchain(ChangeEventArgs e)
	{
		// A missing value parses as Unknown. Any other value must match a Blockchain name exactly,
		// or Enum.Parse throws.
		_workflowMetadata.SelectedChain = Enum.Parse<Blockchain>(e.Value?.ToString() ?? Blockchain.Unknown.ToString());
		// Keyed by ItemId, so duplicate ItemIds from the metadata service would make ToDictionary
		// throw.
		var interfaces = _metadataService.GetInterfaces(Deployment.SelectedChain, _workflow.Dependencies).ToDictionary(x=>x.ItemId, y=>y.Name);
		// Iterates over a copy, because removing from the list being enumerated would throw.
		foreach (var toRemove in _workflow.Interfaces.ToList())
		{
			if (!interfaces.ContainsKey(toRemove))
			{
				_workflow.Interfaces.Remove(toRemove);
			}
		}

		await Save();
		UpdateCanDeploy();
		// Reprints the code so the viewer reflects the newly selected chain.
		if (_viewCode)
		{
			await Code();
		}
	}

	private async Task NextPage()
	{
		// Jumps straight to Audit instead of stepping forward by one.
		_workflowMetadata.EditStep = WorkflowEditStep.Audit;
		await Save();
		await DisposeCode();
		NavigationManager.OpenWorkflow(_workflowMetadata);
	}

	/// <summary>
	/// Shows the spec of the current workflow
	/// </summary>
	private async Task Export()
	{
		// Shows the current in-memory spec. History rows call the overload with their own stored
		// spec instead.
		await Export(new WorkflowSerializer().Serialize(_workflow));
	}

	private async Task Export(string spec)
	{
		await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", spec, true);
	}

	private async Task Code()
	{
		// Can be null when no chain is selected, and that case is reported to the user.
		var flow = ServiceProvider.GetFlow(_workflowMetadata);
		if (flow == null)
		{
			await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", "No selected blockchain");
			return;
		}

		var code = await flow.Print(_workflowMetadata, false);
		await JsRuntime.InvokeVoidAsync("MyLib.ShowCode", code);
		_viewCode = true;
	}

	private void CodeSubscribe()
	{
		SubscribeHandler.OneTime("Active subscription needed to extract code.");
	}

	private void DeploySubscribe()
	{
		SubscribeHandler.OneTime("Unlock deployments on a paid plan.");
	}

	private async Task Delete()
	{
		// Uses the browser's confirm dialog. Cancelling returns without deleting anything.
		if (!await JsRuntime.InvokeAsync<bool>("confirm", "Are you sure?")) return;

		await Client.DeleteWorkflow(_workflowMetadata, _workflowMetadata.Id);
		await DisposeCode();
		NavigationManager.NavigateTo("/");
	}

	/// <summary>
	/// Single throws unless the list has exactly one native currency. A saved currency that is not
	/// in the list falls back to the native one, so the select always shows an existing option.
	/// </summary>
	private string GetSelectedCurrencyIdentifier()
	{
		var currencies = GetCurrencies();
		var nativeCurrency = currencies.Single(x => x.IsNative);
		var selectedCurrencyName = _workflow?.Currency?.GetIdentifier();
		return (currencies.FirstOrDefault(x => x.GetIdentifier() == selectedCurrencyName)?.GetIdentifier()) ?? nativeCurrency.GetIdentifier();
	}

	private async Task OnToggle()
	{
		UpdateCanDeploy();
		await Save();
		if (_viewCode)
		{
			await Code();
		}
	}

	/// <summary>
	/// The selected keys are ignored and the count of applicable interfaces is used instead. For
	/// example, 3 applicable gives "Ownable + 2", and 1 gives just "Ownable".
	/// </summary>
	string ShowStandardsSelectorText(IEnumerable<string> selectedKeys)
	{
		var count = new MetadataService().GetApplicableInterfaces(_workflow, _workflowMetadata).Count;
		return "Ownable" + (count > 1 ? $" + {count - 1}" : string.Empty);
	}

	/// <summary>
	/// Applicable interfaces that are not among the chain's selectable keys are shown by label as
	/// pseudo-options.
	/// </summary>
	private List<string> GetPseudoOptions(Dictionary<string, string> interfaces)
	{
		var applicableInterfaces = new MetadataService().GetApplicableInterfaces(_workflow, _workflowMetadata);
		return applicableInterfaces
			.Where(x => !interfaces.ContainsKey(x.ItemId))
			.Select(x => x.Label)
			.ToList();
	}

	/// <summary>
	/// Network currencies come first, then the tokens for the selected chain and kind.
	/// </summary>
	private IList<Currency> GetCurrencies() => NetworkService.GetCurrencies(_workflowMetadata.SelectedChain, Kind)
		.Concat(Kind == BlockchainKind.Testnet ? TestNetCurrencies[_workflowMetadata.SelectedChain] : MainNetCurrencies[_workflowMetadata.SelectedChain])
		.ToList();

	/// <summary>
	/// Called from the token right pane, which the markup opens for deployed ERC404 workflows.
	/// Failures are shown as a message and return false.
	/// </summary>
	public async Task<bool> ExecuteTransfer(MoneyProperty money, AddressProperty address)
	{
		await JsRuntime.InvokeVoidAsync("MyLib.ShowSpinner", "Executing transfer");
		try
		{
			await ServiceProvider.GetFlow(_workflowMetadata).RunMethod(GetBlockchainComponent(), _workflowMetadata,
				"transfer", new List<Property> { address, money }, true);
			await JsRuntime.InvokeVoidAsync("MyLib.CloseAllModals");
			return true;
		}
		catch (Exception e)
		{
			await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", "Error: " + e.Message);
			return false;
		}
	}

	public async Task<bool> Mint(MoneyProperty money)
	{
		await JsRuntime.InvokeVoidAsync("MyLib.ShowSpinner", "Executing mint");
		try
		{
			// Same pattern as ExecuteTransfer, but it calls mintERC20 with the amount only.
			await ServiceProvider.GetFlow(_workflowMetadata).RunMethod(GetBlockchainComponent(), _workflowMetadata, "mintERC20",
				new List<Property> { money }, true);
			await JsRuntime.InvokeVoidAsync("MyLib.CloseAllModals");
			return true;
		}
		catch (Exception e)
		{
			await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", "Error: " + e.Message);
			return false;
		}
	}

	/// <summary>
	/// Both lookups are built during initialization, and GetCurrencies picks one by the metadata's
	/// selected kind.
	/// </summary>
	ILookup<Blockchain, Currency> TestNetCurrencies;
	ILookup<Blockchain, Currency> MainNetCurrencies;
	/// <summary>Set by the lookups, last in OnInitializedAsync: a connecting wallet or the layout can render the page before.</summary>
	private bool Loaded => MainNetCurrencies != null;
	/// <summary>
	/// Filtered to the page's kind, newest first. HasBeenDeployed reads it to turn Deploy into
	/// Re-Deploy and show Run or Launch.
	/// </summary>
	private IList<WorkflowDeployment> _history;
}
