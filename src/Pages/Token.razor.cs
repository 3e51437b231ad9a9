/*
 * Runs the token management page, where a signed-in user edits a token's metadata, picks a target
 * blockchain and network kind, and can view the generated contract code, deploy it, delete it or
 * run a transfer. OnInitializedAsync loads or creates the TokenMetadata and subscribes to its
 * OnUpdate event, so every edit re-checks deployability and saves. BuildRenderTree renders the
 * editor, the two selectors and one wallet component per chain, and captures references to each of
 * them. After the first render, the wallets' StateChanged events also call UpdateCanDeploy, whose
 * canDeploy and deployIssue decide which buttons appear. Code printing, deployment and transfers
 * go through a flow resolved from the service provider, and the page reaches the browser through
 * the MyLib JavaScript functions.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Welrodex.App.Model;
using Welrodex.App.Model.Services;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;
using Welrodex.Client.Lib.Data;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Services;
using Welrodex.Client.Lib.Services.Flow;
using Welrodex.Client.Lib.Shared;
using Welrodex.Lib.Services;
using Welrodex.Lib.Helpers;
using Welrodex.Lib.Shared.Blockchain;
using Welrodex.Model;
using Welrodex.Model.Helpers;
using Welrodex.Model.Services;
using Base = Welrodex.Lib.Shared.Blockchain.Base;

namespace Welrodex.Client.Lib.Pages
{
	[Authorize]
	[Layout(typeof(MainLayout))]
	[Route("/token/{Id?}")]
	public class Token : ComponentBase, IWalletVisible
	{
		/// <summary>
		/// Every element this class builds gets this value as an attribute, the same attribute that
		/// appears inside the literal markup strings, so scoped styles match both kinds of output.
		/// </summary>
		private const string Scope = "b-boh8frszu6";

		[Inject] public Web3AuthenticationStateProvider _authStateProvider { get; set; }
		[Inject] public MetadataService _metadataService { get; set; }
		[Parameter] public string Id { get; set; }

		[Inject] private RightPaneState RightPanel { get; set; }
		[Inject] private NetworkService NetworkService { get; set; }
		[Inject] private SubscribeHandler SubscribeHandler { get; set; }
		[Inject] private IServiceProvider ServiceProvider { get; set; }
		[Inject] private IJSRuntime JsRuntime { get; set; }
		[Inject] private ILogger<Deploy> Log { get; set; }
		[Inject] private NavigationManager NavigationManager { get; set; }
		[Inject] private ServiceClient Client { get; set; }

		public event Action<bool> WalletVisibleChanged;

		/// <summary>
		/// Always true. Near receives the page itself as its WalletVisible parameter.
		/// </summary>
		public bool WalletVisible { get; } = true;

		/// <summary>
		/// These references are filled in by component reference capture during rendering and stay
		/// null until the first render completes. OnAfterRenderAsync and GetBlockchainComponent
		/// rely on that order.
		/// </summary>
		public Near NearComponent { get; set; }
		public Polygon PolygonComponent { get; set; }
		public Evmos EvmosComponent { get; set; }
		public  Base BaseComponent { get; set; }
		public Bttc BttcComponent { get; set; }
		public Binance BinanceComponent { get; set; }
		public Aurora AuroraComponent { get; set; }
		public Taraxa TaraxaComponent { get; set; }
		public Redbelly RedbellyComponent { get; set; }
		public Scroll ScrollComponent { get; set; }
		public Avalanche AvalancheComponent { get; set; }
		public Ethereum EthereumComponent { get; set; }
		
		/// <summary>
		/// Null until UpdateCanDeploy first runs. showDeploy treats null as false, so the disabled
		/// Deploy button shows until then.
		/// </summary>
		private bool? canDeploy;
		private bool showDeploy => canDeploy.GetValueOrDefault();
		private bool _viewCode;
		private ProfileMetadata Profile;
		private AuthenticationResult AuthResult;
		private TokenMetadata _tokenMetadata;
		private TokenEditor _tokenEditor;
		private bool _viewDebugData;
		/// <summary>
		/// Shown in the tooltip next to the disabled Deploy button. UpdateCanDeploy replaces it
		/// with the wallet or editor message, or with null when deployment is allowed. It is
		/// rendered as a MarkupString, so its text is emitted as markup.
		/// </summary>
		private string deployIssue = "Wallet not set up.";

		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<PageTitle>(0);
			builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Token management")));
			builder.CloseComponent();

			// Runs on every render, so the right pane always gets the current metadata, including
			// the object that replaces the initial null once initialization finishes, together
			// with ExecuteTransfer as its transfer callback.
			RightPanel.Update(new TokenRightPaneEditContext(_tokenMetadata, ExecuteTransfer, null));

			builder.AddMarkupContent(3, "<section b-boh8frszu6><div class=\"row\" b-boh8frszu6><div class=\"col col-6\" b-boh8frszu6><h1 b-boh8frszu6>Token management </h1></div></div></section>\r\n");

			builder.OpenElement(4, "section");
			builder.AddAttribute(5, "id", "deploySettingsSection");
			builder.AddAttribute(6, "class", _viewCode ? "withCode" : "");
			builder.AddAttribute(7, Scope);
			builder.OpenElement(8, "div");
			builder.AddAttribute(9, "class", "row");
			builder.AddAttribute(10, Scope);

			builder.OpenComponent<TokenEditor>(11);
			builder.AddAttribute(12, "Token", _tokenMetadata);
			builder.AddComponentReferenceCapture(13, editor => _tokenEditor = (TokenEditor)editor);
			builder.CloseComponent();
			builder.AddMarkupContent(14, "\r\n\t\t");
			builder.AddMarkupContent(15, "<div class=\"col col-12 formtextelement\" b-boh8frszu6><h2 b-boh8frszu6>Blockchain</h2></div>\r\n\t\t");

			builder.OpenElement(16, "div");
			builder.AddAttribute(17, "class", "col col-12");
			builder.AddAttribute(18, Scope);
			builder.OpenElement(19, "select");
			builder.AddAttribute(20, "name", "blockchain");
			builder.AddAttribute(21, "class", "deployInput");
			// _tokenMetadata can still be null here. OnInitializedAsync awaits authentication
			// before it assigns the metadata, and the component can render during that wait, so
			// every read of it in this method is null-conditional.
			builder.AddAttribute(22, "value", _tokenMetadata?.SelectedChain);
			builder.AddAttribute(23, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, UpdateBlockchain));
			builder.AddAttribute(24, Scope);
			// NEAR is left out of the choices, although the Near component is still rendered and
			// GetBlockchainComponent still maps NEAR when metadata already holds it.
			foreach (var chain in Enum.GetValues<Blockchain>().Where(v => v != Blockchain.NEAR))
			{
				builder.OpenElement(25, "option");
				builder.AddAttribute(26, "value", chain);
				builder.AddAttribute(27, Scope);
				builder.AddContent(28, EnumExtensions.GetEnumDescription(chain));
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(29, "\r\n\t\t");

			builder.OpenElement(30, "div");
			builder.AddAttribute(31, "class", "col col-12");
			builder.AddAttribute(32, Scope);
			builder.OpenElement(33, "select");
			builder.AddAttribute(34, "name", "blockchain");
			builder.AddAttribute(35, "class", "deployInput");
			builder.AddAttribute(36, "value", _tokenMetadata?.SelectedBlockchainKind);
			builder.AddAttribute(37, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, UpdateKind));
			builder.AddAttribute(38, Scope);
			foreach (var kind in Enum.GetValues<BlockchainKind>())
			{
				builder.OpenElement(39, "option");
				builder.AddAttribute(40, "value", kind);
				builder.AddAttribute(41, Scope);
				builder.AddContent(42, EnumExtensions.GetEnumDescription(kind));
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(43, "\r\n\t\t");

			// Near is built inline rather than through AddWallet because it also receives the
			// WalletVisible parameter.
			builder.OpenComponent<Near>(44);
			builder.AddAttribute(45, "Kind", Kind);
			builder.AddAttribute(46, "WalletVisible", this);
			builder.AddAttribute(47, "Wallet", _tokenMetadata);
			builder.AddComponentReferenceCapture(48, near => NearComponent = (Near)near);
			builder.CloseComponent();
			builder.AddMarkupContent(49, "\r\n\r\n\t\t");

			// AddWallet uses four sequence numbers starting at the one passed in. For example,
			// Polygon takes 50 to 53, the markup after it takes 54 and the next wallet starts at
			// 55. Keeping each position's sequence fixed lets the renderer diff frames correctly.
			AddWallet<Polygon>(builder, 50, wallet => PolygonComponent = wallet);
			builder.AddMarkupContent(54, "\r\n\r\n\t\t");
			AddWallet<Aurora>(builder, 55, wallet => AuroraComponent = wallet);
			builder.AddMarkupContent(59, "\r\n\r\n\t\t");
			AddWallet<Redbelly>(builder, 60, wallet => RedbellyComponent = wallet);
			builder.AddMarkupContent(64, "\r\n\r\n\t\t");
			AddWallet<Taraxa>(builder, 65, wallet => TaraxaComponent = wallet);
			builder.AddMarkupContent(69, "\r\n\r\n\t\t");
			AddWallet<Avalanche>(builder, 70, wallet => AvalancheComponent = wallet);
			builder.AddMarkupContent(74, "\r\n\r\n\t\t");
			AddWallet<Scroll>(builder, 75, wallet => ScrollComponent = wallet);
			builder.AddMarkupContent(79, "\r\n\r\n\t\t");
			AddWallet<Ethereum>(builder, 80, wallet => EthereumComponent = wallet);
			builder.AddMarkupContent(84, "\r\n\r\n\t\t");
			AddWallet<Evmos>(builder, 85, wallet => EvmosComponent = wallet);
			builder.AddMarkupContent(89, "\r\n\t\t");
			AddWallet<Base>(builder, 90, wallet => BaseComponent = wallet);
			builder.AddMarkupContent(94, "\r\n\t\t");
			AddWallet<Bttc>(builder, 95, wallet => BttcComponent = wallet);
			builder.AddMarkupContent(99, "\r\n\r\n\t\t");
			AddWallet<Binance>(builder, 100, wallet => BinanceComponent = wallet);

			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(104, "\r\n");
			builder.AddMarkupContent(105, "<section class=\"footer wideSection\" id=\"ideSection\" b-boh8frszu6><div id=\"ide\" style=\"height:100%;width:100%;\" b-boh8frszu6></div></section>\r\n");

			builder.OpenElement(106, "section");
			builder.AddAttribute(107, "class", "footer wideSection");
			builder.AddAttribute(108, Scope);
			builder.OpenElement(109, "div");
			builder.AddAttribute(110, "class", "row");
			builder.AddAttribute(111, Scope);

			builder.OpenElement(112, "div");
			builder.AddAttribute(113, "class", "col col-6 nowrap");
			builder.AddAttribute(114, Scope);
			builder.OpenElement(115, "div");
			builder.AddAttribute(116, "class", "createnew-frame123");
			builder.AddAttribute(117, Scope);
			builder.OpenElement(118, "div");
			builder.AddAttribute(119, "class", "createnew-textbtn2 likeAButton buttonWithIcon");
			builder.AddAttribute(120, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Delete));
			builder.AddAttribute(121, Scope);
			builder.AddMarkupContent(122, "<span class=\"createnew-text26\" b-boh8frszu6>Delete</span>\r\n\t\t\t\t\t<img src=\"_content/Welrodex.Client.Lib/assets/icon_garbage.svg\" alt=\"24generaldeleteI273194234111\" class=\"createnew-image24generaldelete\" b-boh8frszu6>");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(123, "\r\n\t\t");

			builder.OpenElement(124, "div");
			builder.AddAttribute(125, "class", "col col-6 right nowrap");
			builder.AddAttribute(126, Scope);
			// When deployment is not allowed, a disabled button and the issue tooltip show.
			// Non-developers get locked Deploy and View code buttons that only open the
			// subscription prompt. Developers on Mainnet get a button that opens the deployMainnet
			// modal. Other developers get a button that calls DeployFlow directly.
			if (showDeploy)
			{
				if (!_viewDebugData)
				{
					builder.OpenElement(127, "div");
					builder.AddAttribute(128, "class", "createnew-textbtn3 likeAButton");
					builder.AddAttribute(129, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeploySubscribe));
					builder.AddAttribute(130, Scope);
					builder.AddMarkupContent(131, "<span class=\"createnew-text27 smsm-Semibold\" b-boh8frszu6>Deploy &#128274;</span>");
					builder.CloseElement();
				}
				else if (_tokenMetadata?.SelectedBlockchainKind == BlockchainKind.Mainnet)
				{
					builder.AddMarkupContent(132, "<div class=\"createnew-textbtn3 likeAButton\" data-bs-toggle=\"modal\" data-bs-target=\"#deployMainnet\" b-boh8frszu6><span class=\"createnew-text27 smsm-Semibold\" b-boh8frszu6>Deploy</span>\r\n\t\t\t\t\t\t<img src=\"_content/Welrodex.Client.Lib/assets/arrow_right_light.svg\" alt=\"24arrowsmrightI273193615111\" class=\"createnew-image24arrowsmright\" b-boh8frszu6></div>");
				}
				else
				{
					builder.OpenElement(133, "div");
					builder.AddAttribute(134, "class", "createnew-textbtn3 likeAButton");
					builder.AddAttribute(135, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeployFlow));
					builder.AddAttribute(136, Scope);
					builder.AddMarkupContent(137, "<span class=\"createnew-text27 smsm-Semibold\" b-boh8frszu6>Deploy</span>\r\n\t\t\t\t\t\t<img src=\"_content/Welrodex.Client.Lib/assets/arrow_right_light.svg\" alt=\"24arrowsmrightI273193615111\" class=\"createnew-image24arrowsmright\" b-boh8frszu6>");
					builder.CloseElement();
				}

				if (_viewDebugData)
				{
					builder.OpenElement(138, "div");
					builder.AddAttribute(139, "class", "createnew-textbtn1 likeAButton");
					builder.AddAttribute(140, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Code));
					builder.AddAttribute(141, Scope);
					builder.OpenElement(142, "span");
					builder.AddAttribute(143, "class", "createnew-text25 smsm-Semibold");
					builder.AddAttribute(144, Scope);
					builder.AddContent(145, _viewCode ? "Refresh code" : "View code");
					builder.CloseElement();
					builder.CloseElement();
				}
				else
				{
					builder.OpenElement(146, "div");
					builder.AddAttribute(147, "class", "createnew-textbtn1 likeAButton");
					builder.AddAttribute(148, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CodeSubscribe));
					builder.AddAttribute(149, Scope);
					builder.AddMarkupContent(150, "<span class=\"createnew-text25 smsm-Semibold\" b-boh8frszu6>View code &#128274;</span>");
					builder.CloseElement();
				}
			}
			else
			{
				builder.AddMarkupContent(151, "<div class=\"createnew-textbtn3 disabledButton\" b-boh8frszu6><span class=\"createnew-text27 smsm-Semibold\" b-boh8frszu6>Deploy</span>\r\n\t\t\t\t\t<img src=\"_content/Welrodex.Client.Lib/assets/arrow_right_light.svg\" alt=\"24arrowsmrightI273193615111\" class=\"createnew-image24arrowsmright\" b-boh8frszu6></div>\r\n\t\t\t\t");
				builder.OpenElement(152, "span");
				builder.AddAttribute(153, "class", "hover");
				builder.AddAttribute(154, Scope);
				builder.OpenElement(155, "span");
				builder.AddAttribute(156, "class", "hovertooltip");
				builder.AddAttribute(157, Scope);
				// Cast to MarkupString, so the text is inserted as HTML rather than escaped.
				builder.AddContent(158, (MarkupString)deployIssue);
				builder.CloseElement();
				builder.AddMarkupContent(159, "\r\n\t\t\t\t\t");
				builder.AddMarkupContent(160, "<svg xmlns=\"http://www.w3.org/2000/svg\" width=\"18\" height=\"18\" fill=\"red\" class=\"bi bi-exclamation-circle-fill\" viewBox=\"0 0 18 18\" b-ikyi595nyr b-boh8frszu6><path d=\"M16 8A8 8 0 1 1 0 8a8 8 0 0 1 16 0zM8 4a.905.905 0 0 0-.9.995l.35 3.507a.552.552 0 0 0 1.1 0l.35-3.507A.905.905 0 0 0 8 4zm.002 6a1 1 0 1 0 0 2 1 1 0 0 0 0-2z\" b-ikyi595nyr b-boh8frszu6></path></svg>");
				builder.CloseElement();
			}

			// The explorer link uses the network for the island of the current Kind and the
			// address stored under that same Kind. If the kind changes after deployment, the link
			// follows the newly selected kind.
			if (_tokenMetadata?.IsDeployed ?? false)
			{
				builder.OpenElement(161, "a");
				builder.AddAttribute(162, "class", "createnew-textbtn1 likeAButton");
				builder.AddAttribute(163, "href", NetworkService.GetNetwork(_tokenMetadata.GetIsland(Kind)).CreateExplorerUrl(_tokenMetadata?.GetAddress(Kind)));
				builder.AddAttribute(164, Scope);
				builder.AddMarkupContent(165, "<span class=\"createnew-text25 smsm-Semibold\" b-boh8frszu6>Open</span>");
				builder.CloseElement();
			}
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.AddMarkupContent(166, "\r\n\r\n");

			// Confirmation dialog opened only by the Mainnet Deploy button. Its Agree button runs
			// DeployFlow, which closes all modals when it finishes, whether or not deployment
			// succeeded.
			builder.OpenElement(167, "div");
			builder.AddAttribute(168, "class", "modal fade");
			builder.AddAttribute(169, "id", "deployMainnet");
			builder.AddAttribute(170, "tabindex", "-1");
			builder.AddAttribute(171, "role", "dialog");
			builder.AddAttribute(172, "aria-labelledby", "generateModalLabel");
			builder.AddAttribute(173, "aria-hidden", "true");
			builder.AddAttribute(174, Scope);
			builder.OpenElement(175, "div");
			builder.AddAttribute(176, "class", "modal-dialog");
			builder.AddAttribute(177, "role", "document");
			builder.AddAttribute(178, Scope);
			builder.OpenElement(179, "div");
			builder.AddAttribute(180, "class", "modal-content");
			builder.AddAttribute(181, Scope);
			builder.AddMarkupContent(182, "<div class=\"modal-header\" b-boh8frszu6><h5 class=\"modal-title\" id=\"generateModalLabel\" b-boh8frszu6>Deploy smart-contract</h5>\r\n\t\t\t\t<button type=\"button\" class=\"close\" data-bs-dismiss=\"modal\" aria-label=\"Close\" b-boh8frszu6><span aria-hidden=\"true\" b-boh8frszu6>&times;</span></button></div>\r\n\t\t\t");
			builder.AddMarkupContent(183, "<div class=\"modal-body\" b-boh8frszu6><ul b-boh8frszu6><li b-boh8frszu6>The resulting smart contract generated from your workflow design is provided \"as is\", without any warranties or assurances of correct operation.</li>\r\n\t\t\t\t\t<li b-boh8frszu6>Welrodex does not guarantee that the smart contract will be free of errors, bugs, or vulnerabilities.</li>\r\n\t\t\t\t\t<li b-boh8frszu6>It is your responsibility to thoroughly audit, test, and verify the smart contract before deployment and use.</li>\r\n\t\t\t\t\t<li b-boh8frszu6>Welrodex accepts no liability for any direct, indirect, consequential, incidental, special, punitive or other losses, damages, liabilities, claims or expenses you might suffer as a result of deploying or using the smart contract.</li></ul>\r\n\t\t\t\t<a href=\"https://www.welrodex.net/Terms\" target=\"_blank\" b-boh8frszu6>Read Welrodex terms of service</a></div>\r\n\t\t\t");
			builder.OpenElement(184, "div");
			builder.AddAttribute(185, "class", "modal-footer");
			builder.AddAttribute(186, Scope);
			builder.AddMarkupContent(187, "<button type=\"button\" class=\"btn btn-secondary\" data-bs-dismiss=\"modal\" b-boh8frszu6>Cancel</button>\r\n\t\t\t\t");
			builder.OpenElement(188, "button");
			builder.AddAttribute(189, "type", "button");
			builder.AddAttribute(190, "class", "btn btn-primary");
			builder.AddAttribute(191, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DeployFlow));
			builder.AddAttribute(192, Scope);
			builder.AddContent(193, "Agree");
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
			builder.CloseElement();
		}

		/// <summary>
		/// Renders one wallet component bound to the current Kind and metadata, and stores its
		/// reference through the capture callback. It uses sequence through sequence+3, so callers
		/// must leave that range free.
		/// </summary>
		private void AddWallet<TWallet>(RenderTreeBuilder builder, int sequence, Action<TWallet> capture) where TWallet : IComponent
		{
			builder.OpenComponent<TWallet>(sequence);
			builder.AddAttribute(sequence + 1, "Kind", Kind);
			builder.AddAttribute(sequence + 2, "Wallet", _tokenMetadata);
			builder.AddComponentReferenceCapture(sequence + 3, component => capture((TWallet)component));
			builder.CloseComponent();
		}
		
		/// <summary>
		/// Authenticates first because the ownership check and the developer flag need AuthResult
		/// and Profile.
		/// </summary>
		protected override async Task OnInitializedAsync()
		{
			await base.OnInitializedAsync();

			await ReAuthenticate();
			
			// Detaching from any earlier metadata object keeps OnTokenChange from staying attached
			// to an object this page no longer uses.
			if (_tokenMetadata != null)
				_tokenMetadata.OnUpdate -= OnTokenChange;
			
			// With no Id, a blank token is created and the URL is rewritten to include its new Id,
			// so the address now refers to this token.
			if (string.IsNullOrWhiteSpace(Id))
			{
				_tokenMetadata = new TokenMetadata();
				NavigationManager.NavigateTo($"/token/{_tokenMetadata.Id}", false);
			}
			else
			{
				try
				{
					_tokenMetadata = await Client.GetTokenMetadata(Id);
				}
				catch (Exception e)
				{
					// On a load failure the message is shown and initialization stops.
					// _tokenMetadata stays null, no OnUpdate handler is attached and canDeploy is
					// never computed here.
					await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", e.Message);
					return;
				}

				// A token that belongs to a different user than the authenticated one is rejected
				// with an exception instead of being shown.
				if (_tokenMetadata != null && _tokenMetadata.User != AuthResult.UserId)
					throw new Exception("Cannot retrieve token!");

				// A null result from the server is treated as a new, empty token.
				if (_tokenMetadata == null)
					_tokenMetadata = new TokenMetadata();
			}

			if (_tokenMetadata != null)
				_tokenMetadata.OnUpdate += OnTokenChange;
			
			// Only profiles with the Developer claim see the real Deploy and View code actions. A
			// null Profile yields false.
			_viewDebugData = Profile?.Claims.HasFlag(ProfileClaims.Developer) == true;
			
			// UpdateCanDeploy calls _tokenEditor.Validate, so it relies on the editor reference
			// having been captured by an earlier render.
			UpdateCanDeploy();
		}

		/// <summary>
		/// Async void because it is attached as an event handler. Deployability is updated before
		/// saving so the buttons reflect the edit even if the save throws, and that error is shown
		/// as a message instead of escaping the handler.
		/// </summary>
		private async void OnTokenChange()
		{
			UpdateCanDeploy();
			try
			{
				await Save();
			}
			catch (Exception e)
			{
				await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", e.Message);
			}
		}

		/// <summary>
		/// Refreshes both AuthResult and Profile. DeployFlow calls this again so that a login state
		/// or subscription change since page load is taken into account.
		/// </summary>
		private async Task ReAuthenticate()
		{
			AuthResult = await _authStateProvider.Authenticate();
			Profile = await _authStateProvider.GetProfile(AuthResult);
		}

		protected override Task OnAfterRenderAsync(bool firstRender)
		{
			// Wallet references exist only after the first render, so the twelve StateChanged
			// subscriptions are made once here. After that, any wallet state change re-evaluates
			// deployability.
			if (firstRender)
			{
				NearComponent.StateChanged += UpdateCanDeploy;
				PolygonComponent.StateChanged += UpdateCanDeploy;
				AuroraComponent.StateChanged += UpdateCanDeploy;
				TaraxaComponent.StateChanged += UpdateCanDeploy;
				RedbellyComponent.StateChanged += UpdateCanDeploy;
				ScrollComponent.StateChanged += UpdateCanDeploy;
				AvalancheComponent.StateChanged += UpdateCanDeploy;
				EthereumComponent.StateChanged += UpdateCanDeploy;
				EvmosComponent.StateChanged += UpdateCanDeploy;
				BaseComponent.StateChanged += UpdateCanDeploy;
				BttcComponent.StateChanged += UpdateCanDeploy;
				BinanceComponent.StateChanged += UpdateCanDeploy;
			}
			
			return base.OnAfterRenderAsync(firstRender);
		}

		/// <summary>
		/// Combines two checks into canDeploy and deployIssue: the selected chain's wallet check
		/// and the token editor's validation. The editor is checked last, so its message wins when
		/// both fail. For example, if the wallet reports "A" and the editor reports "B", the
		/// tooltip shows "B".
		/// </summary>
		private void UpdateCanDeploy()
		{
			var wallet = GetBlockchainComponent();
			bool valid;
			var previousShowDeploy = showDeploy;
			var previousDeployIssue = deployIssue;

			if (wallet == null)
			{
				deployIssue = "No selected blockchain";
				valid = false;
			}
			else
			{
				if (!wallet.CanDeploy(out var walletIssue))
				{
					deployIssue = walletIssue;
					valid = false;
				}
				else
					valid = true;
			}

			if (!_tokenEditor.Validate(out var tokenIssue))
			{
				deployIssue = tokenIssue;
				valid = false;
			}
			
			// When valid, the issue is cleared so no stale message remains in the tooltip.
			deployIssue = valid ? null : deployIssue;
			canDeploy = valid;

			// Re-renders only when the button state flips or a new non-empty issue appears. For
			// example, if canDeploy was null with "Wallet not set up." and now passes, showDeploy
			// goes from false to true, which triggers a render. A repeated identical issue does
			// not.
			if (previousShowDeploy != showDeploy || (!string.IsNullOrWhiteSpace(deployIssue) && previousDeployIssue != deployIssue))
				StateHasChanged();
		}

		/// <summary>
		/// Maps the selected chain to its captured wallet component. A null metadata, or a chain
		/// with no case here, yields null, which UpdateCanDeploy reports as "No selected
		/// blockchain".
		/// </summary>
		private IWallet GetBlockchainComponent()
		{
			return _tokenMetadata?.SelectedChain switch
			{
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
		}

		/// <summary>
		/// Persists the metadata and, if the code panel has been opened, regenerates it so the
		/// shown code matches what was saved.
		/// </summary>
		private async Task Save()
		{
			await Client.SaveToken(_tokenMetadata);

			if (_viewCode)
				await Code();
		}

		/// <summary>
		/// Deployability is checked again here because the modal's Agree button can be clicked
		/// whatever state the page was in when the modal opened.
		/// </summary>
		private async Task DeployFlow()
		{
			Log.LogInformation("Checking if can start deploy");

			UpdateCanDeploy();

			if (!canDeploy.GetValueOrDefault())
				return;
			
			await ReAuthenticate();

			// Authentication is checked after ReAuthenticate refreshes AuthResult. A user who is
			// not logged in gets a message and nothing is compiled.
			if (!AuthResult.IsAuthenticated)
			{
				await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", "Please log-in to use compiler services.");
				return;
			}

			// Only Mainnet needs the Subscription claim. Testnet deployment goes ahead without it.
			var canDeployNow = Profile != null && Profile.Claims.HasFlag(ProfileClaims.Subscription);

			if (_tokenMetadata?.SelectedBlockchainKind == BlockchainKind.Mainnet && !canDeployNow)
			{
				SubscribeHandler.Subscribe("Current subscription does not allow to deploy to production/live.");
				return;
			}
			
			Log.LogInformation("Starting deploy");

			// Saved before compiling so the compile and deploy step works from the latest stored
			// token.
			await Client.SaveToken(_tokenMetadata);

			var flow = ServiceProvider.GetFlow(_tokenMetadata);
			var result = await flow.CompileAndDeploy(GetBlockchainComponent(), _tokenMetadata, _authStateProvider, false);

			// Deployment counts as successful only when a non-empty contract address comes back.
			// Otherwise nothing in the metadata is changed, but modals are still closed below.
			if (!string.IsNullOrWhiteSpace(result?.ContractAddress))
			{
				Log.LogInformation($"Deployed to {result.ContractAddress}");
				
				// The address is stored per network kind, the same key the Open link and the
				// wallet components read through Kind.
				_tokenMetadata.SetAddress(Kind, result.ContractAddress);

				_tokenMetadata.Abi = result.Abi;
				
				_tokenMetadata.IsDeployed = true;
				_tokenMetadata.DeployedAt = DateTimeOffset.Now;
				
				await Save();
			}

			await JsRuntime.InvokeVoidAsync("MyLib.CloseAllModals");
			
			Log.LogInformation("Deploy procedure finished");
		}

		private async Task UpdateBlockchain(ChangeEventArgs e)
		{
			// A null value falls back to the enum's default member. A string that is not a member
			// name makes Enum.Parse throw.
			_tokenMetadata.SelectedChain = Enum.Parse<Blockchain>(e.Value?.ToString() ?? default(Blockchain).ToString());
			await Save();
			// Re-evaluated after the save because a different chain selects a different wallet
			// component and its CanDeploy result.
			UpdateCanDeploy();

			if (_viewCode)
				await Code();
		}
		
		private async Task UpdateKind(ChangeEventArgs e)
		{
			// A null value falls back to Testnet, matching the fallback in Kind.
			_tokenMetadata.SelectedBlockchainKind = Enum.Parse<BlockchainKind>(e.Value?.ToString() ?? BlockchainKind.Testnet.ToString());
			await Save();
			UpdateCanDeploy();
			
			if (_viewCode)
				await Code();
		}
		
		/// <summary>
		/// Falls back to Testnet while metadata is null, so the wallet components always receive a
		/// concrete kind.
		/// </summary>
		private BlockchainKind Kind => _tokenMetadata?.SelectedBlockchainKind ?? BlockchainKind.Testnet;
		
		/// <summary>
		/// Shown to non-developers in place of the real View code action, and it only opens the
		/// subscription prompt with this reason.
		/// </summary>
		private void CodeSubscribe()
		{
			SubscribeHandler.Subscribe("Active subscription needed to extract code.");
		}
		
		/// <summary>
		/// Shown to non-developers in place of the real Deploy action, and it only opens the
		/// subscription prompt with this reason.
		/// </summary>
		private void DeploySubscribe()
		{
			SubscribeHandler.Subscribe("Active subscription needed to deploy contract and to auto-generate an interactive dashboard to operate it.");
		}

		/// <summary>
		/// Prints the contract source through the chain's flow and shows it in the browser. Setting
		/// _viewCode afterwards switches the section to its withCode layout on the next render and
		/// makes later saves and selector changes refresh the code.
		/// </summary>
		private async Task Code()
		{
			var flow = ServiceProvider.GetFlow(_tokenMetadata);

			// No flow for the current metadata is reported as no selected blockchain, and the code
			// view state stays as it was.
			if (flow == null)
			{
				await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", "No selected blockchain");
				return;
			}

			var result = await flow.Print(_tokenMetadata);

			await JsRuntime.InvokeVoidAsync("MyLib.ShowCode", result);
			
			_viewCode = true;
		}
		
		/// <summary>
		/// Hides the code panel only if it was opened. _viewCode is left unchanged.
		/// </summary>
		private async Task DisposeCode()
		{
			if (!_viewCode)
				return;
			
			await JsRuntime.InvokeVoidAsync("MyLib.HideCode");
		}
		
		/// <summary>
		/// Asks for confirmation through the browser's confirm dialog, then deletes the token on
		/// the server, hides any code panel and leaves the page.
		/// </summary>
		private async Task Delete()
		{
			if (!await JsRuntime.InvokeAsync<bool>("confirm", "Are you sure?"))
				return;

			await Client.DeleteToken(_tokenMetadata, _tokenMetadata.Id);
			await DisposeCode();
			NavigationManager.NavigateTo("/");
		}
		
		/// <summary>
		/// Callback handed to the right pane. It calls the contract's transfer method with the
		/// address first and then the amount, and returns true on success or false after showing
		/// the error, so the caller can react to the outcome.
		/// </summary>
		public async Task<bool> ExecuteTransfer(MoneyProperty money, AddressProperty address)
		{
			await JsRuntime.InvokeVoidAsync("MyLib.ShowSpinner", "Executing transfer");

			try
			{
				var flow = ServiceProvider.GetFlow(_tokenMetadata);
				await flow.RunMethod(GetBlockchainComponent(),
					_tokenMetadata,
					"transfer",
					new List<Property>() { address, money },
					true);
				// Only reached when RunMethod did not throw, so modals are closed only after a
				// successful transfer.
				await JsRuntime.InvokeVoidAsync("MyLib.CloseAllModals");

				return true;
			}
			catch (Exception ex)
			{
				await JsRuntime.InvokeVoidAsync("MyLib.ShowMessage", $"Error: {ex.Message}");
				return false;
			}
		}
	}
}
