/*
 * Shows a deployed workflow, found by URL and optionally by island, kind and deployment from the
 * query, either as its latest items or as one item with its history and participants.
 * OnParametersSetAsync loads and deserializes the workflow, picks the flow for its chain, and
 * builds a one-workflow group. That group has a details widget and a button widget carrying every
 * transition. Nothing is read from the chain until a wallet arrives through Connected, which
 * creates the shared PageContext once and then calls Load; widgets raising StateChanged on that
 * context trigger Load again.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welrodex.App.Model;
using Welrodex.App.Model.Services.Records;
using Welrodex.Client.Lib.Helpers;
using Welrodex.Client.Lib.Services;
using Welrodex.Client.Lib.Services.Flow;
using Welrodex.Lib.Helpers;
using Welrodex.Lib.Services;
using Welrodex.Model;

namespace Welrodex.Client.Lib.Pages
{
	/// <summary>Runs a deployed workflow: its items, one item with its transitions, history and participants.</summary>
	[Route("/flow/{Url}/{Id:long?}")]
	[Layout(typeof(Shared.MainLayout))]
	public partial class Run
	{
		[Parameter] public string Url { get; set; }
		[Parameter] public long? Id { get; set; }
		[Parameter, SupplyParameterFromQuery(Name = "DeploymentId")] public string DeploymentId { get; set; }
		[Parameter, SupplyParameterFromQuery(Name = "Kind")] public string KindName { get; set; }
		[Parameter, SupplyParameterFromQuery(Name = "island")] public string Island { get; set; }

		[Inject] private ServiceClient Client { get; set; }
		[Inject] private AuthenticationStateProvider AuthenticationStateProvider { get; set; }
		[Inject] private IServiceProvider ServiceProvider { get; set; }
		[Inject] private NavigationManager NavigationManager { get; set; }
		[Inject] private WidgetRegistry WidgetRegistry { get; set; }

		private AuthenticationResult _authState;
		private WorkflowMetadata _workflowMetadata;
		private Workflow _workflow;
		private IFlow _flow;
		private IWallet _wallet;
		private bool _notFound;
		private PageContext _pageContext;
		private WidgetLayoutItem _detailsItem;
		private WidgetLayoutItem _buttonItem;
		private IList<WorkflowItem> _items;
		private WorkflowItem _item;
		private IList<HistoryItem> _history;
		private IList<WorkflowProfile> _profiles;

		/// <summary>
		/// An absent or unparsable Kind query value gives null, and Kind then falls back to the
		/// workflow's selected kind.
		/// </summary>
		private BlockchainKind? RequestedKind => Enum.TryParse<BlockchainKind>(KindName, out var kind) ? kind : null;
		private BlockchainKind Kind => RequestedKind ?? _workflowMetadata.SelectedBlockchainKind;

		private State CurrentState => StateOf(_item);

		/// <summary>
		/// The state whose id equals the item's active status; null when there is no item or no
		/// matching state.
		/// </summary>
		private State StateOf(WorkflowItem item) => item == null ? null : _workflow.States.FirstOrDefault(s => s.Id == _workflow.GetActiveStatus(item));

		protected override async Task OnParametersSetAsync()
		{
			_authState = await AuthenticationStateProvider.Authenticate();
			_workflowMetadata = await Client.GetWorkflowByUrl(Url, _authState, Island, RequestedKind, DeploymentId);
			_notFound = _workflowMetadata == null;
			if (_notFound)
			{
				return;
			}

			_workflow = new WorkflowSerializer().Deserialize(_workflowMetadata.Spec, _workflowMetadata.Features);
			_flow = ServiceProvider.GetFlow(_workflowMetadata);

			// The item and its transitions are shown by the dapp widgets, on a page made of this one workflow.
			_pageGroup = new WorkflowGroupMetadata { Name = _workflowMetadata.Project };
			_pageGroup.Add(_workflowMetadata, _workflow);
			_detailsItem = NewWidget("details", false);
			_buttonItem = NewWidget("button", true);
			// Cleared so that the next Connected builds a fresh context for the new parameters and
			// the previous item is not shown.
			_pageContext = null;
			_item = null;
			// With a wallet already held from an earlier pass, the page reloads now instead of
			// waiting for Connected.
			if (_wallet != null)
			{
				await Connected(_wallet);
			}

			WidgetLayoutItem NewWidget(string key, bool withTransitions)
			{
				var widget = WidgetRegistry.GetWidgets().First(x => x.Key == key);
				// Only the button widget gets the transitions, each labelled with its name, on its
				// first button; First throws if the registry has no widget with the key.
				if (withTransitions)
				{
					((WidgetAutoButton)widget.Buttons.First()).GroupTransitions =
						_workflow.Transitions.Select(t => new GroupTransition(t) { Label = t.Name }).ToList();
				}
				return new WidgetLayoutItem { Widget = widget, Workflow = _workflow, WorkflowMetadata = _workflowMetadata };
			}
		}

		private WorkflowGroupMetadata _pageGroup;

		private async Task Connected(IWallet wallet)
		{
			_wallet = wallet;
			if (_pageContext == null)
			{
				_pageContext = new PageContext
				{
					Page = new Page { Title = _workflowMetadata.Project },
					Wallet = _wallet,
					Flow = _flow,
					Group = _pageGroup,
					ServiceClient = Client,
					AuthenticationState = _authState,
				};
				// PageContext.GetId reads this key; with no Id in the route the null value fails
				// to parse, so widgets get 0, a new item.
				_pageContext.Parameters[$"{_workflow.Url}__id"] = Id;
				// InvokeAsync runs Load on the renderer's synchronization context, whichever
				// widget raises the event.
				_pageContext.StateChanged += async () => await InvokeAsync(Load);
			}
			await Load();
		}

		/// <summary>Reads the items, or the opened item with its history and participants.</summary>
		private async Task Load()
		{
			if (Id.HasValue)
			{
				_item = await _flow.LoadItem(_wallet, _workflowMetadata, _workflow, Id.Value);
				_history = await _flow.GetHistory(_wallet, _workflowMetadata, _workflow, Id.Value, Island, RequestedKind?.ToString(), DeploymentId);
				// Participants are the distinct non-empty senders in the history plus the item's
				// owner; a null history counts as none.
				var accounts = (_history ?? new List<HistoryItem>()).Select(x => x.From).Append(_item?.GetString("owner"))
					.Where(x => !string.IsNullOrWhiteSpace(x)).Distinct().ToArray();
				_profiles = await _flow.GetProfiles(_wallet, _workflowMetadata, accounts);
			}
			else
			{
				_items = await _flow.GetLatest(_wallet, _workflowMetadata, _workflow);
			}
			StateHasChanged();
		}
	}
}
